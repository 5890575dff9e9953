using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    /// <summary>
    /// Exception thrown when a bucket already exists
    /// </summary>
    public class BucketAlreadyExistsException : ConnectorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BucketAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="site">The site.</param>
        /// <param name="element">The root.</param>
        /// <param name="inner">The inner.</param>
        // ---------------------------------------------------------------------------------------------
        public BucketAlreadyExistsException(string message, Site site, FSElement element, Exception inner) 
            : base(message, ExceptionMethod.None, site, element, inner)
        {}
    }
}
