/*
 * Describes one bookmarked server connection and holds its secrets only in encrypted form.
 * Password and Passphrase are computed views: setting one encrypts into a backing property, and
 * reading it decrypts. XML serialization stores only the encrypted strings, under the plain
 * element names. The copy constructor goes through these views, while ShallowCopy duplicates the
 * stored ciphertext.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace FTP.Managers
{
    [Serializable]
    public class Site
    {
        /// <summary>
        /// Used by deserialization; Identifier stays Guid.Empty until a value is assigned.
        /// </summary>
        public Site()
        {
            RootDir = null;
        }
        /// <summary>
        /// Copies every setting including Identifier, so the copy is treated as the same site.
        /// Password and Passphrase are decrypted and re-encrypted; a null stored value reads as
        /// empty, so the copy holds an encrypted empty string instead of null.
        /// </summary>
        public Site(Site site)
        {
            Url = site.Url;
            Name = site.Name;
            Port = site.Port;
            Login =site.Login;
            Password =site.Password;
            RootDir = site.RootDir;
            LocalDir = site.LocalDir;
            Identifier = site.Identifier;
            Protocol = site.Protocol;
            KeepPassword = site.KeepPassword;
            UsePassiveMode = site.UsePassiveMode;
            SslMode = site.SslMode;
            Passphrase = site.Passphrase;
            KeepPassphrase = site.KeepPassphrase;
            KeyPath = site.KeyPath;
        }
        /// <summary>
        /// Gives a new site a fresh Identifier, keeps passwords, turns passive mode on and uses no
        /// SSL; Name is left null.
        /// </summary>
        public Site(String url,int port,String login,String password)
        {
            Url = url;
            Port = port;
            Login = login;
            Password = password;
            RootDir = null;
            Identifier = Guid.NewGuid();
            KeepPassword = true;
            UsePassiveMode = true;
            SslMode =SslMode.None;
        }
        public Site(String name,String url, int port, String login, String password, String rootDir, String localDir)
        {
            Url = url;
            Name = name;
            Url = url;
            Port = port;
            Login = login;
            Password = password;
            RootDir = rootDir;
            LocalDir = localDir;
            Identifier = Guid.NewGuid();
            KeepPassword = true;
            UsePassiveMode = true;
            SslMode = SslMode.None;
        }
        public String Name { get; set; }
        public String Url { get; set; }
        public String Login { get; set; }
        [XmlIgnore]
        public string Password {
            // A null backing value reads as an empty string rather than null.
            get { return EncryptedPassword==null ? String.Empty : Protection.Decrypt(EncryptedPassword, Protection.Passphrase(), Protection.Salt(), "SHA1", 2, Protection.Vector(), 256); }
            // Assigning null clears the stored ciphertext instead of encrypting anything.
            set { if (value != null) EncryptedPassword = Protection.Encrypt(value, Protection.Passphrase(), Protection.Salt(), "SHA1", 2, Protection.Vector(), 256); else EncryptedPassword = null; }}

        [XmlElement(ElementName = "Password")]
        public string EncryptedPassword { get; set; }

        [XmlIgnore]
        public string Passphrase
        {
            get { return EncryptedPassphrase == null ? String.Empty : Protection.Decrypt(EncryptedPassphrase, Protection.Passphrase(), Protection.Salt(), "SHA1", 2, Protection.Vector(), 256); }
            set{ if (value != null) EncryptedPassphrase = Protection.Encrypt(value, Protection.Passphrase(), Protection.Salt(), "SHA1", 2, Protection.Vector(), 256); else EncryptedPassphrase = null;}}

        [XmlElement(ElementName = "Passphrase")]
        public string EncryptedPassphrase { get; set; }
        public String KeyPath { get; set; }
        public int Port { get; set; }
        public String RootDir { get; set; }
        public String LocalDir { get; set; }
        public String Protocol { get; set; }
        public SslMode SslMode { get; set; }
        public bool UsePassiveMode { get; set; }
        public bool KeepPassword{get; set;}
        public bool KeepPassphrase{get; set;}
        public System.Guid Identifier { get; set; }
        /// <summary>
        /// Copies field values directly, so the encrypted strings are carried over as-is and
        /// nothing is decrypted.
        /// </summary>
        public Site ShallowCopy()
        {
            return (Site)MemberwiseClone();
        }
        public override string ToString()
        {
            // The password is not included.
            return "Site: " + this.Name + " "+this.Url + " " + this.Port + " Credential: " + this.Login;
        }
    }
    /// <summary>
    /// Connection SSL choice; the constructors that take a URL default it to None.
    /// </summary>
    public enum SslMode
    {
        None,
        Explicit,
        Implicit
    }
}
