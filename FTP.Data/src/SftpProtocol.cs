/*
 * Describes SFTP over SSH, with the "sftp" scheme for both forms and port 22. Each read of
 * Connector gives a fresh SshConnector, the connector type SshTransfer works with. ProtocolFactory
 * maps "sftp", port 22 and SshConnector back to this protocol.
 */
namespace FTP.Data
{
    public sealed class SftpProtocol : Protocol
    {
        #region Properties
        
        public override string Scheme
        {
            get { return "sftp"; }
        }

        public override string SecureScheme
        {
            get { return Scheme; }
        }

        public override string Identifier
        {
            get { return "sftp"; }
        }

        public override string DisplayName
        {
            get { return "SFTP"; }
        }

        public override int DefaultPort
        {
            get { return 22; }
        }

        public override string DefaultUrl
        {
            get { return "203.0.113.12"; }
        }

        public override string Image
        {
            get { return "btn_site_littleSftp"; }
        }

        public override string BigImage
        {
            get { return "btn_site_bigSftp"; }
        }

        public override string UrlFormat
        {
            get { return @"^((?<scheme>sftp)://)?(?:(?<login>[a-zA-Z@()!""#%&'*+,./0-9;<=>?\[\]\\_{|}~^-]+)(?::(?<pwd>[a-zA-Z@()!""#%&'*+,./0-9;<=>?\[\]\\_{|}~^-]+))?@)?(?<domain>[a-zA-Z0-9\-\.%]+)(?::{1}(?<port>[0-9]+)?)?(?:(?<path>/{1}.*))?"; }
        }

        public override Connector Connector
        {
            get { return new SshConnector(); }
        }

        #endregion
    }
}
