using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Events
{
    /// <summary>
    /// Site is fixed at construction by its private setter. A null site is stored as given.
    /// </summary>
    public class DisconnectFromHostEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the site.
        /// </summary>
        /// <value>The site.</value>
        public Site Site { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisconnectFromHostEventArgs"/> class.
        /// </summary>
        /// <param name="site">The site.</param>
        public DisconnectFromHostEventArgs(Site site)
        {
            Site = site ;
        }
    }
}
