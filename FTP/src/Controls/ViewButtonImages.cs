/*
 * Builds WPF pack URIs for the icons of each view-mode menu entry. Every property recomputes its
 * string on each read, adding a "_win10" suffix when Tools.IsWindows10OrHigher returns true. One
 * base name can therefore resolve to either of two image sets in the same resource folder.
 */
using FTP.Shared;

namespace FTP.Controls
{
    public static class ViewButtonImages
    {
        public static string TilesImage
        {
            get
            {
                // Example: on Windows 10 this ends in icon_menu_tiles_win10.png, otherwise in
                // icon_menu_tiles.png.
                return string.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_tiles{0}.png", 
                    (Tools.IsWindows10OrHigher() ? "_win10" : string.Empty));
            }
        }

        public static string DetailsImage
        {
            get
            {
                // Nothing is cached, so the OS check runs again on every read of any of these
                // properties.
                return string.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_details{0}.png",
                    (Tools.IsWindows10OrHigher() ? "_win10" : string.Empty));
            }
        }

        public static string SmallIconsImage
        {
            get
            {
                return string.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_small{0}.png",
                    (Tools.IsWindows10OrHigher() ? "_win10" : string.Empty));
            }
        }

        public static string MediumIconsImage
        {
            get
            {
                return string.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_medium{0}.png",
                    (Tools.IsWindows10OrHigher() ? "_win10" : string.Empty));
            }
        }

        public static string LargeIconsImage
        {
            get
            {
                return string.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_large{0}.png",
                    (Tools.IsWindows10OrHigher() ? "_win10" : string.Empty));
            }
        }

        public static string ExtraLargeIconsImage
        {
            get
            {
                // The {0} slot sits just before ".png", so the suffix always goes on the file name
                // and never on the folder.
                return string.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_extralarge{0}.png",
                    (Tools.IsWindows10OrHigher() ? "_win10" : string.Empty));
            }
        }
    }
}
