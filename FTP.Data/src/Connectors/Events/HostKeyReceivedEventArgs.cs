using System;

namespace FTP.Data.Connectors.Events
{
    /// <summary>
    /// The data used when a host key is received for a connection.
    /// </summary>
    public class HostKeyReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether this instance is trusted.
        /// Set by the delegate.
        /// </summary>
        /// <value><c>true</c> if this instance is trusted; otherwise, <c>false</c>.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public bool CanTrust { get; set; }

        /// <summary>
        /// Gets the algorithm.
        /// </summary>
        /// <value>The algorithm.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public string Algorithm { get; set; }

        /// <summary>
        /// Gets the size of the got.
        /// </summary>
        /// <value>The size of the got.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public int Size { get; set; }

        /// <summary>
        /// Gets the got finger print.
        /// </summary>
        /// <value>The got finger print.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public string FingerPrint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is handled.
        /// Set by the delegate.
        /// </summary>
        /// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
        /// ------------------------------------------------------------------------------------------------------------
        public bool Handled { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="HostKeyReceivedEventArgs"/> class.
        /// </summary>
        /// ------------------------------------------------------------------------------------------------------------
        public HostKeyReceivedEventArgs()
        {
            // Set the default value for CanTrust and Handled.
            // Avoid the delegate to verify these fields if not interested about it.
            CanTrust = false; 
            // Bool properties already default to false, and these assignments make that explicit.
            // A handler that ignores the event leaves it unhandled with the key untrusted. A
            // handler that decides should set Handled to true and CanTrust to its verdict.
            // Algorithm, Size and FingerPrint have public setters and stay null or 0 until
            // assigned.
            Handled = false;
        }
    }
}
