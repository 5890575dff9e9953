using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    /// <summary>
    /// This is raised with ExceptionMethod.None. InvalidName keeps the rejected name apart from the
    /// message, so callers can show it without parsing text.
    /// </summary>
    public class InvalidBucketNameException : ConnectorException
    {
        /// <summary>
        /// Gets or sets the name of the invalid.
        /// </summary>
        /// <value>The name of the invalid.</value>
        public string InvalidName {get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidBucketNameException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="site">The site.</param>
        /// <param name="element">The element.</param>
        /// <param name="invalidName">Name of the invalid.</param>
        // ---------------------------------------------------------------------------------------------
        public InvalidBucketNameException(string message, Site site, FSElement element, string invalidName)
            : base(message, ExceptionMethod.None, site, element, null)
        {
            InvalidName = invalidName ;
        }

        /// <summary>
        /// This matches the overload above but also passes the underlying exception to the base
        /// constructor.
        /// </summary>
        public InvalidBucketNameException(string message, Site site, FSElement element, string invalidName, Exception inner)
            : base(message, ExceptionMethod.None, site, element, inner)
        {
            InvalidName = invalidName;
        }
    }
}
