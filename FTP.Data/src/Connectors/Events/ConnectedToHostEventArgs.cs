using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Events
{
    /// <summary>
    /// Site is fixed at construction by its private setter. A null site is stored as given.
    /// </summary>
    public class ConnectedToHostEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the site.
        /// </summary>
        /// <value>The site.</value>
        public Site Site { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedToHostEventArgs"/> class.
        /// </summary>
        /// <param name="site">The site.</param>
        public ConnectedToHostEventArgs(Site site)
        {
            Site = site ;
        }
    }
}
