/*
 * Base for the protocol descriptors, each exposing its scheme, port, images, URL pattern and
 * connector. The static accessors build a new instance on every read. Reference comparison between
 * two reads therefore fails, and Equals compares Identifier instead.
 */
using System;

namespace FTP.Data
{
    /// <summary>
    /// A protocol represents a way to store/serve data (like FTP, free-disk filesystem, Azure Blob Storage)
    /// </summary>
    public abstract class Protocol
    {
        #region Properties
        
        /// <summary>
        /// Each of these static properties returns a fresh object rather than a cached one.
        /// </summary>
        public static Protocol Local
        {
            get { return new LocalProtocol(); }
        }
        
        public static Protocol Ftp
        {
            get { return new FtpProtocol(); }
        }

        public static Protocol Sftp
        {
            get { return new SftpProtocol(); }
        }

        public static Protocol Azure
        {
            get { return new AzureProtocol(); }
        }

        public static Protocol S3
        {
            get { return new S3Protocol(); }
        }

        public abstract string Scheme { get; }
        public abstract string SecureScheme { get; }
        public abstract string Identifier { get; }
        public abstract string DisplayName { get; }
        public abstract int DefaultPort { get; }
        public abstract string DefaultUrl { get; }
        public abstract string Image { get; }
        public abstract string BigImage { get; }
        public abstract string UrlFormat { get; }
        public abstract Connector Connector { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Matches on Identifier because Azure and S3 share Scheme, SecureScheme and DefaultPort; a
        /// null argument throws.
        /// </summary>
        public bool Equals(Protocol protocol)
        {
            return protocol.Identifier.Equals(Identifier);
        }

        public override string ToString()
        {
            // DisplayName, e.g. "SFTP", is the text given when a protocol is turned into a string.
            return DisplayName;
        }

        #endregion
    }
}
