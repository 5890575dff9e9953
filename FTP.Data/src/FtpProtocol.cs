/*
 * Describes plain FTP, with "ftps" as its secure scheme and port 21 by default. Each read of
 * Connector gives a fresh FtpConnector. ProtocolFactory maps "ftp", "ftps", port 21 and
 * FtpConnector back to this protocol.
 */
namespace FTP.Data
{
    public sealed class FtpProtocol : Protocol
    {
        #region Properties
        
        public override string Scheme
        {
            get { return "ftp"; }
        }

        public override string SecureScheme
        {
            get { return "ftps"; }
        }

        public override string Identifier
        {
            get { return "ftp"; }
        }

        public override string DisplayName
        {
            get { return "FTP"; }
        }

        public override int DefaultPort
        {
            get { return 21; }
        }

        public override string DefaultUrl
        {
            get { return "ftp.domain.com"; }
        }

        public override string Image
        {
            get { return "btn_site_littleFtp"; }
        }

        public override string BigImage
        {
            get { return "btn_site_bigFtp"; }
        }

        public override string UrlFormat
        {
            get { return @"^((?<scheme>ftp|ftps)://)?(?:(?<login>[a-zA-Z@()!""#%&'*+,./0-9;<=>?\[\]\\_{|}~^-]+)(?::(?<pwd>[a-zA-Z@()!""#%&'*+,./0-9;<=>?\[\]\\_{|}~^-]+))?@)?(?<domain>[a-zA-Z0-9\-\.%]+)(?::{1}(?<port>[0-9]+)?)?(?:(?<path>/{1}.*))?"; }
        }

        public override Connector Connector
        {
            get { return new FtpConnector(); }
        }

        #endregion
    }
}
