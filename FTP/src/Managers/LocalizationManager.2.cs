using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using FTP.Resources.Local;
using System.Globalization;
using System.Threading;

namespace FTP.Managers
{
    public static class LocalizationManager
    {
        /// <summary>
        /// Gets the available cultures supported by the application
        /// </summary>
        public static List<CultureInfo> AvailableCultures
        {
            get
            {
                // A new list is built on every read, sorted by native name, e.g. Deutsch, English
                // (United States), français (France).
                return new List<CultureInfo>() { new CultureInfo("en-US"), new CultureInfo("fr-FR"), new CultureInfo("de-DE") }.OrderBy(o => o.NativeName).ToList();
            }
        }

        /// <summary>
        /// Gets the default culture that the application should used
        /// </summary>
        public static CultureInfo DefaultUICulture
        {
            get
            {
                // Matching needs the exact culture, so an installed "fr-CA" falls back rather than
                // picking "fr-FR".
                if (AvailableCultures.Contains(CultureInfo.InstalledUICulture)) return CultureInfo.InstalledUICulture;
                else return AvailableCultures[0];
            }
        }

        /// <summary>
        /// Gets or sets the culture used to find resources
        /// </summary>
        public static CultureInfo CurrentUICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            // Only the calling thread changes; other threads keep their own UI culture.
            set { Thread.CurrentThread.CurrentUICulture = value; }
        }

        /// <summary>
        /// Picks a value in the localization file using the specified key and for the specified culture
        /// </summary>
        /// <param name="key">the key name</param>
        /// <param name="culture">CultureInfo object</param>
        public static string GetString(string key, CultureInfo culture)
        {
            // A new ResourceManager is created per call; a missing key returns null.
            ResourceManager resManager = new ResourceManager("FTP.Resources.Local.Strings", typeof(Strings).Assembly);
            return resManager.GetString(key, culture);
        }
    }
}
