/*
 * Holds a connector's proxy settings and expected host fingerprint as plain settable properties,
 * with no validation.
 */
using System;

namespace FTP.Data
{
    public class ConnectorConfiguration
    {
        public ConnectorConfiguration()
        { }

        public ProxyType ProxyType { get; set; }
        public string ProxyHost { get; set; }
        public Int32 ProxyPort { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }

        public String HostFingerPrint { get; set; }
    }
}
