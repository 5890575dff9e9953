/*
 * Keeps the updater's state (last check time, run-once flag, skipped version and the check toggle)
 * in the running program's per-user configuration file, under the "FTP.Properties.Settings"
 * section of the userSettings group. The constructor sets defaults, takes the application name and
 * installed version from the assembly's version info, then overlays stored values. Each setter
 * changes one property and then rewrites all four settings. When that section is missing,
 * LoadValues and SaveValues return false without touching anything, so values live only in memory.
 */
using System;
using System.Configuration;
using System.Xml;

namespace SybeTra.AppUpdater
{
    public class SettingsConfiguration : IConfiguration
    {
        private Configuration _configuration;

        public SettingsConfiguration(string assemblyName)
        {
            // Defaults go first because LoadValues overwrites only the settings it finds.
            InitWithDefaultValues();

            AssemblyInformations informations = new AssemblyInformations(assemblyName);
            ApplicationName = informations.ProductName;
            InstalledVersion = informations.ProductVersion;

            LoadValues();
        }

        public string ApplicationName { get; private set; }
        public string InstalledVersion { get; private set; }
        public DateTime LastCheckTime { get; private set; }
        public bool DidRunOnce { get; private set; }
        public string SkipThisVersion { get; private set; }
        public bool CheckForUpdate { get; private set; }

        private Configuration Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    // Opened once on first use; later loads and saves reuse this object, so
                    // outside edits to the file after that are not seen.
                    _configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                }

                return _configuration;
            }
        }

        public void SetCheckForUpdate(bool checkForUpdate)
        {
            CheckForUpdate = checkForUpdate;
            SaveValues();
        }

        public void SetLastCheckTime()
        {
            // Stored in UTC, but written back through ToString without a kind marker.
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

        public bool LoadValues()
        {
            ClientSettingsSection section = GetSettings(Configuration);
            if (section == null)
            {
                return false;
            }

            SettingElement setting = section.Settings.Get("LastCheckTime");
            if (setting != null)
            {
                // Parses with the current culture, matching the LastCheckTime.ToString() format
                // written by SaveValues.
                LastCheckTime = Convert.ToDateTime(setting.Value.ValueXml.InnerText);
            }

            setting = section.Settings.Get("DidRunOnce");
            if (setting != null)
            {
                // Accepts "True" or "False" in any case, as bool.ToString writes; other text
                // throws FormatException.
                DidRunOnce = Convert.ToBoolean(setting.Value.ValueXml.InnerText);
            }

            setting = section.Settings.Get("SkipThisVersion");
            if (setting != null)
            {
                SkipThisVersion = setting.Value.ValueXml.InnerText;
            }

            setting = section.Settings.Get("CheckForUpdate");
            if (setting != null)
            {
                CheckForUpdate = Convert.ToBoolean(setting.Value.ValueXml.InnerText);
            }

            return true;
        }

        public bool SaveValues()
        {
            ClientSettingsSection section = GetSettings(Configuration);
            if (section == null)
            {
                return false;
            }

            // A missing setting is created with an empty value element and added before its text
            // is set, so after one save all four exist.
            SettingElement setting = section.Settings.Get("LastCheckTime");
            if (setting == null)
            {
                setting = CreateSettingElement("LastCheckTime");
                section.Settings.Add(setting);
            }
            setting.Value.ValueXml.InnerText = LastCheckTime.ToString();

            setting = section.Settings.Get("DidRunOnce");
            if (setting == null)
            {
                setting = CreateSettingElement("DidRunOnce");
                section.Settings.Add(setting);
            }
            setting.Value.ValueXml.InnerText = DidRunOnce.ToString();

            setting = section.Settings.Get("SkipThisVersion");
            if (setting == null)
            {
                setting = CreateSettingElement("SkipThisVersion");
                section.Settings.Add(setting);
            }
            setting.Value.ValueXml.InnerText = SkipThisVersion;

            setting = section.Settings.Get("CheckForUpdate");
            if (setting == null)
            {
                setting = CreateSettingElement("CheckForUpdate");
                section.Settings.Add(setting);
            }
            setting.Value.ValueXml.InnerText = CheckForUpdate.ToString();

            // forceSaveAll is true, so the file is written whether or not the configuration
            // reports changes.
            Configuration.Save(ConfigurationSaveMode.Modified, true);

            return true;
        }

        private void InitWithDefaultValues()
        {
            // MinValue stands for "never checked" until a stored time is loaded.
            LastCheckTime = DateTime.MinValue;
            DidRunOnce = false;
            SkipThisVersion = string.Empty;
            CheckForUpdate = true;
        }

        private SettingElement CreateSettingElement(string name)
        {
            SettingElement element = new SettingElement(name, SettingsSerializeAs.String);
            // The value element comes from a throwaway XmlDocument and becomes the setting's
            // ValueXml, whose InnerText holds the stored string.
            XmlElement value = new XmlDocument().CreateElement("value");
            element.Value.ValueXml = value;

            return element;
        }

        private ClientSettingsSection GetSettings(Configuration configuration)
        {
            // Returns null when the group or section is missing, or when the section is not a
            // ClientSettingsSection.
            ConfigurationSectionGroup group = configuration.SectionGroups["userSettings"];
            if (group != null)
            {
                return group.Sections["FTP.Properties.Settings"] as ClientSettingsSection;
            }

            return null;
        }
    }
}
