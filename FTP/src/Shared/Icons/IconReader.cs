/*
 * Gives shell icons for files and folders, and thumbnails for local pictures, through one shared
 * instance. Icons are looked up by the element's name and by whether it is a folder. The shell is
 * told to use those attributes instead of reading the file, so a remote element gets the same icon
 * as a local one with its extension. GetIconIndex and LoadIconIndex both go through GetFileInfo:
 * one asks for the system image list index, the other for an icon handle that becomes a frozen WPF
 * image and is then released. The thumbnail and executable tests depend on the extension lists,
 * and thumbnails also on the file existing on disk.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FTP.Data;

namespace FTP.Shared.Icons
{
    /// <summary>
    /// The shell's icons for files and folders, found by name and kind so that remote elements get
    /// the icon of their type too, and thumbnails of local pictures.
    /// </summary>
    public class IconReader
    {
        /// <summary>
        /// Flag values passed to SHGetFileInfo. The two attribute values describe a folder or an
        /// ordinary file, because the shell does not read the file itself.
        /// </summary>
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        /// <summary>
        /// These are compared with the lower-cased extension, dot included, so ".JPG" matches
        /// ".jpg".
        /// </summary>
        private static readonly string[] Pictures = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };
        private static readonly string[] Programs = { ".exe", ".msi", ".bat", ".cmd", ".com" };
        private static readonly IconReader instance = new IconReader();

        /// <summary>
        /// Laid out to match the native SHFILEINFO structure, with its fixed 260- and 80-character
        /// text buffers, so the shell can fill it in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static IconReader Instance
        {
            get { return instance; }
        }

        public int GetIconIndex(FSElement element, IconSize size)
        {
            SHFILEINFO info = GetFileInfo(element, SHGFI_SYSICONINDEX | (size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON));
            return info.iIcon;
        }

        /// <summary>
        /// The icon of the element's kind; the index from GetIconIndex names the same icon.
        /// </summary>
        public ImageSource LoadIconIndex(FSElement element, IconSize size, int index)
        {
            SHFILEINFO info = GetFileInfo(element, SHGFI_ICON | (size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON));
            if (info.hIcon == IntPtr.Zero)
                return null;
            try
            {
                // The image is frozen so it can be used from other threads. The handle is released
                // in finally, whether or not the conversion succeeds, because an icon obtained
                // with SHGFI_ICON belongs to the caller.
                ImageSource icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                icon.Freeze();
                return icon;
            }
            finally
            {
                DestroyIcon(info.hIcon);
            }
        }

        public bool CanHaveThumbnail(FSElement element)
        {
            // True only for a file whose extension is in the picture list and whose FullPath
            // exists on this machine. A null name gives an empty extension and so false.
            return element is FSFile && Array.IndexOf(Pictures, (Path.GetExtension(element.Name) ?? string.Empty).ToLowerInvariant()) >= 0 && File.Exists(element.FullPath);
        }

        /// <summary>
        /// A small picture of a local image file, or null when it can't be read.
        /// </summary>
        public ImageSource LoadThumbnail(FSElement element)
        {
            try
            {
                var thumbnail = new BitmapImage();
                thumbnail.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not held open
                // afterwards. Decoding at a width of 256 pixels keeps memory small, and the height
                // follows the aspect ratio.
                thumbnail.CacheOption = BitmapCacheOption.OnLoad;
                thumbnail.DecodePixelWidth = 256;
                thumbnail.UriSource = new Uri(element.FullPath);
                thumbnail.EndInit();
                thumbnail.Freeze();
                return thumbnail;
            }
            catch (Exception)
            {
                // Any failure, such as a damaged or locked file, yields null instead of an
                // exception.
                return null;
            }
        }

        public bool IsExecutable(FSElement element)
        {
            // Only the extension is checked; the file need not exist.
            return element is FSFile && Array.IndexOf(Programs, (Path.GetExtension(element.Name) ?? string.Empty).ToLowerInvariant()) >= 0;
        }

        private static SHFILEINFO GetFileInfo(FSElement element, uint flags)
        {
            var info = new SHFILEINFO();
            // Folders get the directory attribute and everything else gets the normal one.
            // SHGFI_USEFILEATTRIBUTES is always added, so the shell works from the name and this
            // attribute alone.
            uint attributes = element is FSDirectory ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
            SHGetFileInfo(element.Name ?? string.Empty, attributes, ref info, (uint)Marshal.SizeOf(info), flags | SHGFI_USEFILEATTRIBUTES);
            return info;
        }
    }
}
