/*
 * Declares P/Invoke signatures and the marshalled records for the Windows network APIs.
 * NetServerEnum and NetShareEnum fill a native buffer with SERVER_INFO or SHARE_INFO records that
 * the caller walks and must then free with NetApiBufferFree, and WNetAddConnection3 connects to a
 * remote resource described by NetResource. The enum values are those the Windows headers define
 * for these calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Win32
{
    /// <summary>
    /// netapi32 and mpr calls that list the computers and shares of the network.
    /// </summary>
    public static class NativeMethods
    {
        public enum ServerPlatform
        {
            /// <summary>
            /// The platform id comes back in sv100_platform_id; current Windows machines report NT.
            /// </summary>
            DOS = 300,
            OS2 = 400,
            NT = 500,
            OSF = 600,
            VMS = 700
        }

        /// <summary>
        /// The values are bit flags and may be combined; All asks for every server type.
        /// </summary>
        [Flags]
        public enum ServerTypes : uint
        {
            Workstation = 0x00000001,
            Server = 0x00000002,
            All = 0xFFFFFFFF
        }

        public enum ShareType : uint
        {
            Disk = 0,
            Printer = 1,
            Device = 2,
            IPC = 3,
            /// <summary>
            /// Special is a bit OR-ed onto a base type for administrative shares such as C$, so a
            /// raw value can be Disk with this bit set; mask it off before comparing with the base
            /// types.
            /// </summary>
            Special = 0x80000000
        }

        public enum ResourceType
        {
            Any = 0,
            Disk = 1,
            Print = 2
        }

        [Flags]
        public enum ResourceConnection
        {
            CONNECT_UPDATE_PROFILE = 0x1,
            CONNECT_INTERACTIVE = 0x8
        }

        /// <summary>
        /// The field order must match the native record: a platform id, then a pointer to a Unicode
        /// name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SERVER_INFO_100
        {
            public ServerPlatform sv100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string sv100_name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public ShareType ShareType;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
        }

        /// <summary>
        /// Laid out like the native level-2 share record; the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_2
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetName;
            public ShareType ShareType;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Remark;
            public int Permissions;
            public int MaxUsers;
            public int CurrentUsers;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Path;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Password;
        }

        /// <summary>
        /// Declared as a class, not a struct, so it marshals by reference as the pointer
        /// WNetAddConnection3 expects; the field order must match the native NETRESOURCE.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class NetResource
        {
            public int Scope;
            public ResourceType ResourceType;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        /// <summary>
        /// The buffer address comes back as a 64-bit value and must go to NetApiBufferFree; 0 means
        /// success, any other return value is an error code.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetServerEnum(string servername, int level, out long bufptr, int prefmaxlen, out int entriesread, out int totalentries, ServerTypes servertype, string domain, IntPtr resume_handle);

        /// <summary>
        /// resume_handle starts at 0 and lets a caller continue an enumeration that reported more
        /// data.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetShareEnum(string servername, int level, out long bufptr, int prefmaxlen, out int entriesread, out int totalentries, ref int resume_handle);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(long buffer);

        /// <summary>
        /// 0 means the connection was made; with a null user name and password the current user's
        /// credentials are used.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetAddConnection3(IntPtr hwndOwner, NetResource lpNetResource, string lpPassword, string lpUserName, ResourceConnection dwFlags);
    }
}
