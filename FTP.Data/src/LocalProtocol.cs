/*
 * Describes the local filesystem as a protocol, with the "local" scheme for both forms, no port,
 * no images and no URL pattern. Each read of Connector gives a new LocalDriveConnector.
 */
namespace FTP.Data
{
    public sealed class LocalProtocol : Protocol
    {
        #region Properties
        
        public override string Scheme
        {
            get { return "local"; }
        }

        public override string SecureScheme
        {
            get { return Scheme; }
        }

        public override string Identifier
        {
            get { return "local"; }
        }

        public override string DisplayName
        {
            get { return "Local"; }
        }

        public override int DefaultPort
        {
            // Zero stands for no network port; GetDefaultProtocol(0) returns this protocol because
            // no other known protocol uses 0.
            get { return 0; }
        }

        public override string DefaultUrl
        {
            // The default location is the root of the C: drive rather than a host name.
            get { return "C:\\"; }
        }

        public override string Image
        {
            get { return string.Empty; }
        }

        public override string BigImage
        {
            get { return string.Empty; }
        }

        public override string UrlFormat
        {
            get { return string.Empty; }
        }

        public override Connector Connector
        {
            get { return new LocalDriveConnector(); }
        }

        #endregion
    }
}
