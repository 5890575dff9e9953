using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace FTP.Shared
{
    /// <summary>
    ///     Class providing extensions methods to execute shell commands
    /// </summary>
    public class ShellExtensions
    {
         #region Static
        /// <summary>
        ///     Display the properties dialog box on a file or a folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isFolder"></param>
        /// <param name="windowHandle"></param>
        public static void ShowFileProperties(string path, bool isFolder, IntPtr windowHandle)
        {
            // Opens the shell Properties sheet for a file, or for a folder given through
            // lpDirectory.
            var info = new NativeMethods.SHELLEXECUTEINFO();
            info.cbSize = Marshal.SizeOf(info);
            info.lpVerb = "properties";

            if (isFolder)
            {
                info.lpDirectory = path;
            }
            else
            {
                info.lpFile = path;
            }
            info.nShow = 5;
            // The mask flags and show value are passed through unchanged from the caller's needs.
            info.fMask = 0xC;
            info.hwnd = windowHandle;
            NativeMethods.ShellExecuteEx(ref info);
        }

        /// <summary>
        ///     Display a open with dialog box
        /// </summary>
        /// <param name="path"></param>
        public static void OpenWith(string path)
        {
            // On Windows version 6 and later, the Open With dialog is opened through rundll32.
            // Older systems use the "openas" verb. The path is not quoted here.
            if (Environment.OSVersion.Version.Major > 5)
            {
                Process.Start("rundll32.exe", string.Format("shell32.dll,OpenAs_RunDLL {0}", path));
                return;
            }

            var info = new NativeMethods.SHELLEXECUTEINFO();
            info.cbSize = Marshal.SizeOf(info);
            info.lpVerb = "openas";
            info.lpFile = path;
            info.nShow = 1;
            NativeMethods.ShellExecuteEx(ref info);
        }

        /// <summary>
        ///     Open a file with the default program
        /// </summary>
        /// <param name="path"></param>
        public static void OpenFile(string path)
        {
            ExecuteShellCommand(path, null);
        }

        /// <summary>
        ///     Check if a file can be open with Environment.ProcessStart()
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool CanOpen(string fileName)
        {
            // A name with characters invalid in file names, such as a full path containing ':', is
            // rejected before ProcessStartInfo looks up its verbs.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            {
                return false;
            }

            var processStart = new ProcessStartInfo(fileName);
            foreach (var verb in processStart.Verbs)
            {
                if (verb.ToLower() == "open")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Explore a folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="selectItem"></param>
        public static void ExplorePath(string path, bool selectItem)
        {
            if (selectItem)
            {
                // The path is quoted so explorer accepts paths with spaces. "/select" opens the
                // parent folder with the item highlighted.
                ExecuteShellCommand("explorer.exe", "/select,\"" + path + "\"");
            }
            else
            {
                ExecuteShellCommand("explorer.exe", "\"" + path + "\"");
            }
        }

        /// <summary>
        ///     Expose the process.start() through windows api
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        public static void ExecuteShellCommand(string command, string arguments)
        {
            using (var process = new Process
            {
                StartInfo = { FileName = command, Arguments = arguments },
                EnableRaisingEvents = false
            })
            {
                process.Start();
            }
        }


        /// <summary>
        ///     Open the site with the web browser
        /// </summary>
        /// <param name="url"></param>
        public static void OpenWebBrowser(string url)
        {
            try
            {
                ExecuteShellCommand(url, null);
            }
            catch (Win32Exception)
            {
                // If the shell has no handler for the URL, it falls back to Internet Explorer.
                Process.Start("iexplore.exe", url);
            }
        }
        #endregion
    }
}
