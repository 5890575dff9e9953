/*
 * Static helpers: where the settings file lives, the main window's screen scaling, Windows version
 * checks, text for sizes, speeds, durations and drive kinds, and two ways of running code on a
 * chosen thread. PerformOnMainThread lets background work touch the UI through the application
 * dispatcher. StartSTATask runs a function on its own STA thread and hands back its result or
 * error as a task. The path helpers pass straight through to FTP.Data.Utils.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FTP.Resources.Local;

namespace FTP.Shared
{
    /// <summary>
    /// Paths of the application's files, formatting of sizes and times, and the main thread.
    /// </summary>
    public static class Tools
    {
        public static string SteedApplicationDataFolder
        {
            // A folder under the user's roaming application data.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SybeTra", "Steed"); }
        }

        public static string SettingsPath
        {
            get
            {
                // The folder is created on every read, so callers can write the file right away;
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(SteedApplicationDataFolder);
                return Path.Combine(SteedApplicationDataFolder, "settings.xml");
            }
        }

        public static string BookmarksFile
        {
            get { return "bookmarks.xml"; }
        }

        /// <summary>
        /// How much the main window is scaled from 96 dpi: 1.0 at 96 dpi, 1.5 at 144 dpi.
        /// </summary>
        public static double RenderScale
        {
            get
            {
                var window = Application.Current == null ? null : Application.Current.MainWindow;
                var source = window == null ? null : PresentationSource.FromVisual(window);
                // M11 is the horizontal device scale. Before the main window is presented, or when
                // there is no application, 1.0 is returned.
                return source == null || source.CompositionTarget == null ? 1.0 : source.CompositionTarget.TransformToDevice.M11;
            }
        }

        public static bool IsWindows7OrHigher()
        {
            // Version 6.1 is the version number of Windows 7; the check also requires an NT
            // platform.
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1);
        }

        public static bool IsWindows10OrHigher()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(10, 0);
        }

        public static string FormatFileSize(long size)
        {
            // Each unit is used once the size reaches 1024 of the smaller one: 1023 stays in
            // bytes, 1536 becomes 1.5 in the kilobyte unit, and 5368709120 becomes 5 in the
            // gigabyte unit. Kilobytes and megabytes show at most one decimal and gigabytes two.
            // Negative sizes stay in bytes. Unit names come from the localized strings.
            if (size < 1024)
                return string.Format("{0} {1}", size, Strings.main_byte);
            if (size < 1024 * 1024)
                return string.Format("{0:0.#} {1}", size / 1024.0, Strings.main_kbyte);
            if (size < 1024L * 1024 * 1024)
                return string.Format("{0:0.#} {1}", size / (1024.0 * 1024), Strings.main_mbyte);
            return string.Format("{0:0.##} {1}", size / (1024.0 * 1024 * 1024), Strings.main_gbyte);
        }

        public static string FormatTimeSpan(TimeSpan timeSpan)
        {
            // Hours are shown only from one hour on: 75 seconds gives "1:15" and 90 minutes gives
            // "1:30:00".
            return timeSpan.TotalHours >= 1 ? timeSpan.ToString(@"h\:mm\:ss") : timeSpan.ToString(@"m\:ss");
        }

        /// <summary>
        /// A speed in bytes per second, e.g. "1.5 MB/s".
        /// </summary>
        public static string FormatTransferSpeed(double bytesPerSecond)
        {
            // The speed is truncated to whole bytes first: 1572864.7 becomes 1572864, shown as 1.5
            // in the megabyte unit followed by "/s".
            return FormatFileSize((long)bytesPerSecond) + "/s";
        }

        public static void PerformOnMainThread(Action action)
        {
            // Without an application, or when already on its dispatcher thread, the action runs at
            // once. Otherwise Invoke blocks the caller until the UI thread has run it.
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs the function on a new single-threaded-apartment thread, as shell calls need.
        /// </summary>
        public static Task<T> StartSTATask<T>(Func<T> function)
        {
            var completion = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    // The function's result or exception completes the task, so awaiting the task
                    // rethrows an error raised on the thread.
                    completion.SetResult(function());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive when the application exits.
            thread.IsBackground = true;
            thread.Start();
            return completion.Task;
        }

        public static string GetDriveType(DriveType driveType)
        {
            // Every drive type not listed, fixed disks included, is described as a local disk.
            switch (driveType)
            {
                case DriveType.Removable:
                    return "Removable Disk";
                case DriveType.Network:
                    return "Network Drive";
                case DriveType.CDRom:
                    return "CD Drive";
                default:
                    return "Local Disk";
            }
        }

        public static string GetNetworkComputerType()
        {
            return "Computer";
        }

        public static string GetShareType()
        {
            return "Network Share";
        }

        public static string GetExtension(string path)
        {
            return FTP.Data.Utils.GetExtension(path);
        }

        public static string GetFileName(string path)
        {
            return FTP.Data.Utils.GetFileName(path);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return FTP.Data.Utils.GetFileNameWithoutExtension(path);
        }
    }
}
