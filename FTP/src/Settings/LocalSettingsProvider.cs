/*
 * Stores application settings in an XML file at Tools.SettingsPath, one child element of the
 * userSettings root per setting, with the element's text as the serialized value. The file is
 * parsed on first access to SettingsXML, and that cached document serves all later reads and
 * writes. GetPropertyValues reads each requested setting, falls back to its default when no
 * element exists, and writes the whole set out when the file does not exist yet. SetPropertyValues
 * updates or creates the element for each value and then saves the document.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Collections.Specialized;
using System.Reflection;
using FTP.Shared;

namespace FTP.Configuration
{
    public class LocalSettingsProvider : SettingsProvider
    {
        private const string RootElement = "userSettings";        
        private XmlDocument _settingsXML;

        /// <summary>
        /// Always the executing assembly's short name; a value assigned here is not stored.
        /// </summary>
        public override string ApplicationName
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            }
            set
            {
            }
        }

        /// <summary>
        /// Built lazily; when no file exists, the in-memory document holds only an XML declaration
        /// and an empty userSettings root, and nothing reaches disk until a save.
        /// </summary>
        public XmlDocument SettingsXML
        {
            get
            {
                if (_settingsXML == null)
                {
                    _settingsXML = new System.Xml.XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities
                    // referenced by the file.
                    _settingsXML.XmlResolver = null;
                    if (File.Exists(Tools.SettingsPath))                        
                    {
                        _settingsXML.Load(Tools.SettingsPath);
                    }
                    else
                    {

                        XmlDeclaration xmldecl;
                        xmldecl = _settingsXML.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                        _settingsXML.AppendChild(xmldecl);

                        XmlNode node = _settingsXML.CreateNode(XmlNodeType.Element, RootElement, "");
                        _settingsXML.AppendChild(node);
                    }                   
                }
                return _settingsXML;
            }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // The name passed in by the settings framework is replaced by ApplicationName.
            base.Initialize(this.ApplicationName, config);
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propvals)
        {
            foreach (SettingsPropertyValue value in propvals)
            {
                SetValue(value);
            }
            // A failed save is swallowed, so the new values then live only in the cached document.
            try
            {
                SettingsXML.Save(Tools.SettingsPath);
            }
            catch (Exception)
            {
            }
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty setting in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(setting);
                // Values just read from the file are marked unchanged rather than as edits.
                value.IsDirty = false;
                value.SerializedValue = GetValue(setting);
                values.Add(value);
            }

            // On first run the values just read, mostly defaults, are written out to create the
            // file.
            if (!File.Exists(Tools.SettingsPath))
            {
                foreach (SettingsPropertyValue value in values)
                {
                    SetValue(value);
                }
                SettingsXML.Save(Tools.SettingsPath);
            }
            return values;
        }

        private bool IsUserScoped(SettingsProperty property)
        {
            return property.Attributes.ContainsKey(typeof(UserScopedSettingAttribute));
        }

        private string GetValue(SettingsProperty setting)
        {
            string ret = string.Empty;
            try
            {
                // The path is relative to the document, so a setting named Port reads the text of
                // the Port element under the userSettings root; a missing element makes
                // SelectSingleNode return null and InnerText throw, which lands in the catch
                // below.
                ret = SettingsXML.SelectSingleNode("userSettings/" + setting.Name).InnerText;
            }
            catch (NullReferenceException)
            {
                if (setting.DefaultValue != null)
                {
                    ret = setting.DefaultValue.ToString();
                }
                else
                {
                    ret = string.Empty;
                }
            }
            return ret;
        }

        private void SetValue(SettingsPropertyValue value)
        {
            XmlElement element = null;
            try
            {                
                element = SettingsXML.SelectSingleNode("userSettings/" + value.Name) as XmlElement;
            }
            catch (Exception)
            {
                element = null;
            }
            if (element != null)
            {
                // A null serialized value is stored as empty text.
                element.InnerText = (value.SerializedValue ?? string.Empty).ToString();
            }
            else
            {
                element = SettingsXML.CreateElement(value.Name);
                element.InnerText = (value.SerializedValue ?? string.Empty).ToString();
                // New elements always go directly under the root, where GetValue looks for them.
                SettingsXML.SelectSingleNode(RootElement).AppendChild(element);
            }
        }
    }
}
