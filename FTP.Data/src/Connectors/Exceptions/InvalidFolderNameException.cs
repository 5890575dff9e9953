using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    /// <summary>
    /// This is raised with ExceptionMethod.None. InvalidName holds the rejected folder name
    /// separately from the message, so callers need not parse it.
    /// </summary>
    public class InvalidFolderNameException : ConnectorException
    {
        /// <summary>
        /// Gets or sets the name of the invalid.
        /// </summary>
        /// <value>The name of the invalid.</value>
        public string InvalidName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidFolderNameException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="site">The site.</param>
        /// <param name="element">The element.</param>
        /// <param name="invalidName">Name of the invalid.</param>
        // ---------------------------------------------------------------------------------------------
        public InvalidFolderNameException(string message, Site site, FSElement element, string invalidName)
            : base(message, ExceptionMethod.None, site, element, null)
        {
            InvalidName = invalidName;
        }

        /// <summary>
        /// This is the same as above, with the underlying exception also passed to the base
        /// constructor.
        /// </summary>
        public InvalidFolderNameException(string message, Site site, FSElement element, string invalidName, Exception inner)
            : base(message, ExceptionMethod.None, site, element, inner)
        {
            InvalidName = invalidName;
        }
    }
}
