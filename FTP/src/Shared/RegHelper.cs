/*
 * Looks up display names for the folder type and for file extensions in the HKEY_CLASSES_ROOT
 * registry hive. Both public lookups can read a FriendlyTypeName value of the form library,-id,
 * split it with GetLibraryName and GetResourceId, and load that string resource from the library
 * through NativeMethods. GetFileType falls back to the key's default value when the name is not in
 * that form. A missing key or value yields an empty string.
 */
using System.Text;
using Microsoft.Win32;

namespace FTP.Shared
{
    public class RegHelper
    {
        #region Public Static
        public static string GetDirectoryType()
        {
            string directoryType = string.Empty;
            using (RegistryKey directoryKey = Registry.ClassesRoot.OpenSubKey("\\Directory"))
            {
                string friendlyName = null;
                if (directoryKey != null)
                {
                    // Before major version 6 the default value is used as it stands; from 6 on,
                    // the name comes from FriendlyTypeName and is resolved through a library
                    // resource.
                    if (System.Environment.OSVersion.Version.Major < 6)
                    {
                        directoryType = directoryKey.GetValue(string.Empty, string.Empty).ToString();
                    }
                    else
                    {
                        friendlyName = directoryKey.GetValue("FriendlyTypeName", string.Empty).ToString();
                        string libraryName = GetLibraryName(friendlyName);
                        if (!string.IsNullOrEmpty(libraryName))
                        {
                            System.IntPtr libraryPointer = NativeMethods.LoadLibrary(libraryName);
                            // LoadString writes at most 1024 characters into this buffer, the same
                            // size passed in the call below.
                            StringBuilder fileTypeName = new StringBuilder(1024);
                            uint resourceId = GetResourceId(friendlyName);
                            if (resourceId != 0)
                            {
                                NativeMethods.LoadString(libraryPointer, resourceId, fileTypeName, 1024);
                                directoryType = fileTypeName.ToString();
                                NativeMethods.FreeLibrary(libraryPointer);
                            }
                        }
                    }
                }
            }
            return directoryType;
        }

        /// <summary>
        /// Get the file type from Windows
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetFileType(string @extension)
        {
            string progId = null;
            string fileType = string.Empty;
            using (RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey("\\" + @extension))
            {
                if (extensionKey != null)
                {
                    // The extension key's default value is the ProgID, and the ProgID's own key
                    // holds the type name; an empty or missing value ends the lookup with an empty
                    // string.
                    progId = extensionKey.GetValue(string.Empty, string.Empty).ToString();
                }
            }

            if (progId != null && progId != string.Empty)
            {
                using (RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey("\\" + progId))
                {
                    string friendlyName = string.Empty;
                    if (extensionKey != null)
                    {
                        friendlyName = extensionKey.GetValue("FriendlyTypeName", string.Empty).ToString();

                        // Only a value containing ",-" is treated as a resource reference. Any
                        // other FriendlyTypeName, including an empty one, falls back to the ProgID
                        // key's default value.
                        if (friendlyName != string.Empty && friendlyName.Contains(",-"))
                        {
                            string libraryName = GetLibraryName(friendlyName);
                            if (!string.IsNullOrEmpty(libraryName))
                            {
                                System.IntPtr libraryPointer = NativeMethods.LoadLibrary(libraryName);
                                StringBuilder builder = new StringBuilder(1024);
                                uint resourceId = GetResourceId(friendlyName);
                                if (resourceId != 0)
                                {
                                    NativeMethods.LoadString(libraryPointer, resourceId, builder, 1024);
                                    fileType = builder.ToString();
                                    NativeMethods.FreeLibrary(libraryPointer);
                                }
                            }
                        }
                        else
                        {
                            fileType = extensionKey.GetValue(string.Empty, string.Empty).ToString();
                        }
                    }
                    return fileType;
                }
            }
            return fileType;
        }
        #endregion
        #region Methods
        #region Private Static
        private static string GetLibraryName(string value)
        {
            string libraryName = value.Split(new char[] { ',' })[0];
            if (!string.IsNullOrEmpty(libraryName))
            {
                return libraryName.Substring(1, libraryName.Length - 1);
            }
            return string.Empty;
        }

        private static uint GetResourceId(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string idenfier = value.Split(new char[] { ',' })[1];
                return uint.Parse(idenfier.Substring(1, idenfier.Length - 1));
            }
            return 0;
        }
        #endregion
        #endregion
    }
}
