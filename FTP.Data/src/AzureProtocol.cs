/*
 * Describes Azure Blob Storage as a fixed set of values read through the Protocol base. It uses
 * the "https" scheme for both the plain and secure forms and defaults to port 443. Each read of
 * Connector hands out a fresh AzureConnector. ProtocolFactory searches these values to map
 * schemes, ports, identifiers and connector types back to this protocol.
 */
namespace FTP.Data
{
    public sealed class AzureProtocol : Protocol
    {
       #region Properties
        
        public override string Scheme
        {
            get { return "https"; }
        }

        /// <summary>
        /// Same as Scheme, so ForScheme("https") could match here or on S3; Azure wins because it
        /// comes before S3 in KnownProtocols.
        /// </summary>
        public override string SecureScheme
        {
            get { return Scheme; }
        }

        public override string Identifier
        {
            get { return "azure"; }
        }

        public override string DisplayName
        {
            get { return "Azure"; }
        }

        public override int DefaultPort
        {
            get { return 443; }
        }

        public override string DefaultUrl
        {
            get { return "blob.core.windows.net"; }
        }

        public override string Image
        {
            get { return "btn_site_littleAzure"; }
        }

        public override string BigImage
        {
            get { return "btn_site_bigAzure"; }
        }

        public override string UrlFormat
        {
            // No URL pattern is given for this protocol, unlike FTP and SFTP.
            get { return string.Empty; }
        }

        public override Connector Connector
        {
            // Each read builds a new connector, so two reads never return the same instance.
            get { return new AzureConnector(); }
        }

        #endregion
    }
}
