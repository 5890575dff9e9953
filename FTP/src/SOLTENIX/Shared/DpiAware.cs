using System;
using System.Windows;
using FTP;

namespace SOLTENIX.Shared
{
    /// <summary>
    /// The DPI of the screens: per monitor from Windows 8.1 on, the system's before.
    /// </summary>
    internal static class DpiAware
    {
        private static bool IsWindows81OrHigher
        {
            get { return Environment.OSVersion.Version >= new Version(6, 3); }
        }

        public static NativeMethods.ProcessDpiAwareness GetPerMonitorDpiAware()
        {
            NativeMethods.ProcessDpiAwareness awareness = NativeMethods.ProcessDpiAwareness.ProcessDpiUnaware;
            if (IsWindows81OrHigher)
                NativeMethods.GetProcessDpiAwareness(IntPtr.Zero, out awareness);
            return awareness;
        }

        public static Point GetSystemDPI()
        {
            IntPtr screen = NativeMethods.GetDC(IntPtr.Zero);
            try
            {
                return new Point(NativeMethods.GetDeviceCaps(screen, NativeMethods.LOGPIXELSX), NativeMethods.GetDeviceCaps(screen, NativeMethods.LOGPIXELSY));
            }
            finally
            {
                NativeMethods.ReleaseDC(IntPtr.Zero, screen);
            }
        }

        public static Point GetDpiForHwnd(IntPtr hwnd)
        {
            if (!IsWindows81OrHigher)
                return GetSystemDPI();
            uint dpiX, dpiY;
            NativeMethods.GetDpiForMonitor(NativeMethods.MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST), 0, out dpiX, out dpiY);
            return new Point(dpiX, dpiY);
        }
    }
}
