/*
 * Holds the update checker's state for SybeTra.AppUpdater through IConfiguration, backed by
 * FTP.Properties.Settings.Default. The constructor takes the product name and version from the
 * named assembly and then loads the four persisted values, which replace the defaults set just
 * before. LoadValues and SaveValues copy all four values in one direction and return true in every
 * case.
 */
using System;
using SybeTra.AppUpdater;

namespace FTP.Configuration
{
    /// <summary>
    /// Update-check state kept in application settings. Each setter writes its own setting and
    /// saves at once through Settings.Default.Save.
    /// </summary>
    public class SteedConfiguration : IConfiguration
    {
        public SteedConfiguration(string assemblyName)
        {
            // Defaults come first so every property holds a defined value before the settings are
            // read.
            InitWithDefaultValues();

            // Name and version come only from the assembly; no method here writes them to the
            // settings.
            AssemblyInformations assemblyInformations = new AssemblyInformations(assemblyName);
            ApplicationName = assemblyInformations.ProductName;
            InstalledVersion = assemblyInformations.ProductVersion;

            LoadValues();
        }

        public string ApplicationName { get; private set; }

        public string InstalledVersion { get; private set; }

        public DateTime LastCheckTime { get; private set; }

        public bool DidRunOnce { get; private set; }

        public string SkipThisVersion { get; private set; }

        public bool CheckForUpdate { get; private set; }       

        private void InitWithDefaultValues()
        {
            LastCheckTime = DateTime.MinValue;
            DidRunOnce = false;
            SkipThisVersion = string.Empty;
            CheckForUpdate = false;
        }

        public void SetCheckForUpdate(bool checkForUpdate)
        {
            CheckForUpdate = checkForUpdate;
            FTP.Properties.Settings.Default.CheckForUpdate = CheckForUpdate;
            FTP.Properties.Settings.Default.Save();
        }

        public void SetLastCheckTime()
        {
            // Stored as UTC, so any comparison with this value must also use UTC.
            LastCheckTime = DateTime.UtcNow;
            FTP.Properties.Settings.Default.LastCheckTime = LastCheckTime;
            FTP.Properties.Settings.Default.Save();
        }

        public void SetVersionToSkip(string versionToSkip)
        {
            SkipThisVersion = versionToSkip;
            FTP.Properties.Settings.Default.SkipThisVersion = SkipThisVersion;
            FTP.Properties.Settings.Default.Save();
        }

        public void SetDidRunOnce(bool didRunOnce)
        {
            DidRunOnce = didRunOnce;
            FTP.Properties.Settings.Default.DidRunOnce = DidRunOnce;
            FTP.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Overwrites all four properties from Settings.Default, including the defaults set in the
        /// constructor.
        /// </summary>
        public bool LoadValues()
        {
            LastCheckTime = FTP.Properties.Settings.Default.LastCheckTime;
            DidRunOnce = FTP.Properties.Settings.Default.DidRunOnce;
            SkipThisVersion = FTP.Properties.Settings.Default.SkipThisVersion;
            CheckForUpdate = FTP.Properties.Settings.Default.CheckForUpdate;
            return true;
        }

        /// <summary>
        /// Writes the four properties back with a single save, unlike the setters, which each save
        /// separately.
        /// </summary>
        public bool SaveValues()
        {
            FTP.Properties.Settings.Default.LastCheckTime = LastCheckTime;
            FTP.Properties.Settings.Default.DidRunOnce = DidRunOnce;
            FTP.Properties.Settings.Default.SkipThisVersion = SkipThisVersion;
            FTP.Properties.Settings.Default.CheckForUpdate = CheckForUpdate;
            FTP.Properties.Settings.Default.Save();
            
            return true;
        }
    }
}
