/*
 * Loads one product's update preferences from HKEY_CURRENT_USER when constructed, and writes them
 * all back after every change. The constructor first sets defaults. It then takes the application
 * name, installed version and key path from AssemblyInformations and calls LoadValues, which
 * replaces a default wherever the key holds a value. Each Set method changes one property and then
 * calls SaveValues, which rewrites all four stored values together and creates the key if it does
 * not exist.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace SybeTra.AppUpdater
{
    /// <summary>
    /// Keeps update preferences in the current user's registry, under Software\company\product.
    /// </summary>
    public class RegistryConfiguration : IConfiguration
    {
        private readonly string _keyPath;

        public RegistryConfiguration(string assemblyName)
        {
            LastCheckTime = DateTime.MinValue;
            DidRunOnce = false;
            SkipThisVersion = string.Empty;
            CheckForUpdate = true;

            AssemblyInformations informations = new AssemblyInformations(assemblyName);
            ApplicationName = informations.ProductName;
            InstalledVersion = informations.ProductVersion;
            // With company name C and product name P this gives Software\C\P under
            // HKEY_CURRENT_USER.
            _keyPath = string.Format(@"Software\{0}\{1}", informations.CompanyName, informations.ProductName);

            LoadValues();
        }

        public string ApplicationName { get; private set; }
        public string InstalledVersion { get; private set; }
        public DateTime LastCheckTime { get; private set; }
        public bool DidRunOnce { get; private set; }
        public string SkipThisVersion { get; private set; }
        public bool CheckForUpdate { get; private set; }

        public void SetCheckForUpdate(bool checkForUpdate)
        {
            CheckForUpdate = checkForUpdate;
            SaveValues();
        }

        public void SetLastCheckTime()
        {
            LastCheckTime = DateTime.UtcNow;
            SaveValues();
        }

        public void SetVersionToSkip(string versionToSkip)
        {
            SkipThisVersion = versionToSkip;
            SaveValues();
        }

        public void SetDidRunOnce(bool didRunOnce)
        {
            DidRunOnce = didRunOnce;
            SaveValues();
        }

        /// <summary>
        /// Returns false and keeps the defaults when the key is absent.
        /// </summary>
        public bool LoadValues()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_keyPath))
            {
                if (key == null)
                {
                    return false;
                }

                // The time is stored as a round-trip "o" string, and RoundtripKind keeps the UTC
                // kind that SetLastCheckTime gives it. A missing value falls back to the current
                // value's own string, so the value stays unchanged. A stored text that is not a
                // date makes Parse throw.
                LastCheckTime = DateTime.Parse((string)key.GetValue("LastCheckTime", LastCheckTime.ToString("o")), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                // SaveValues stores booleans as "True" or "False" text, which Convert.ToBoolean
                // reads back without regard to case.
                DidRunOnce = Convert.ToBoolean(key.GetValue("DidRunOnce", DidRunOnce));
                SkipThisVersion = (string)key.GetValue("SkipThisVersion", SkipThisVersion);
                CheckForUpdate = Convert.ToBoolean(key.GetValue("CheckForUpdate", CheckForUpdate));
            }

            return true;
        }

        public bool SaveValues()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_keyPath))
            {
                key.SetValue("LastCheckTime", LastCheckTime.ToString("o"));
                key.SetValue("DidRunOnce", DidRunOnce.ToString());
                // A null version is written as an empty string, because RegistryKey.SetValue
                // rejects null.
                key.SetValue("SkipThisVersion", SkipThisVersion ?? string.Empty);
                key.SetValue("CheckForUpdate", CheckForUpdate.ToString());
            }

            return true;
        }
    }
}
