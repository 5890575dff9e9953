/*
 * Describes Amazon S3, with the "https" scheme for both forms and port 443. Each read of Connector
 * gives a new S3Connector. Azure shares the scheme and port and is listed first, so
 * ProtocolFactory reaches S3 only by the identifier "s3" or by connector type.
 */
namespace FTP.Data
{
    public sealed class S3Protocol : Protocol
    {
        #region Properties
        
        public override string Scheme
        {
            get { return "https"; }
        }

        public override string SecureScheme
        {
            get { return Scheme; }
        }

        public override string Identifier
        {
            get { return "s3"; }
        }

        public override string DisplayName
        {
            get { return "S3"; }
        }

        public override int DefaultPort
        {
            get { return 443; }
        }

        public override string DefaultUrl
        {
            get { return "s3.amazonaws.com"; }
        }

        public override string Image
        {
            get { return "btn_site_littleS3"; }
        }

        public override string BigImage
        {
            get { return "btn_site_bigS3"; }
        }

        public override string UrlFormat
        {
            // No URL pattern is supplied.
            get { return string.Empty; }
        }

        public override Connector Connector
        {
            get { return new S3Connector(); }
        }

        #endregion
    }
}
