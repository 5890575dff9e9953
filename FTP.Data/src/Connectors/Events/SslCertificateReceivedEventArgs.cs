using System;
using System.Security.Cryptography.X509Certificates;
using FTP.Managers;

namespace FTP.Data.Connectors.Events
{
    /// <summary>
    /// Certificate and Site are not constructor arguments. They have public setters and stay null
    /// until the raiser assigns them.
    /// </summary>
    public class SslCertificateReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether this instance is trusted.
        /// Set by the delegate.
        /// </summary>
        /// <value><c>true</c> if this instance is trusted; otherwise, <c>false</c>.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public bool CanTrust { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is handled.
        /// Set by the delegate.
        /// </summary>
        /// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public bool Handled { get; set; }

        /// <summary>
        /// Gets the certificate.
        /// </summary>
        /// <value>The certificate.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public X509Certificate Certificate { get; set; }

        /// <summary>
        /// Gets the site.
        /// </summary>
        /// <value>The site.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public Site Site { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SslCertificateReceivedEventArgs"/> class.
        /// </summary>
        /// ------------------------------------------------------------------------------------------------------------
        public SslCertificateReceivedEventArgs()
        {
            // Set the default value for CanTrust and Handled.
            // Avoid the delegate to verify these fields if not interested about it.
            CanTrust = false;
            // A handler that ignores the event leaves it unhandled with the certificate untrusted.
            // A handler that decides should set Handled to true and CanTrust to its verdict.
            Handled = false;
        }
    }
}
