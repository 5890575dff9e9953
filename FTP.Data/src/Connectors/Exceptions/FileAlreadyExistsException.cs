using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    /// <summary>
    /// File already exists Exception
    /// </summary>
    public class FileAlreadyExistsException : ConnectorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="site">The site.</param>
        /// <param name="element">The element.</param>
        // ---------------------------------------------------------------------------------------------
        public FileAlreadyExistsException(string message, Site site, FSElement element) 
            : base(message, ExceptionMethod.None, site, element, null)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAlreadyExistsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="site">The site.</param>
        /// <param name="element">The element.</param>
        /// <param name="inner">The inner.</param>
        // ---------------------------------------------------------------------------------------------
        public FileAlreadyExistsException(string message, Site site, FSElement element, Exception inner) 
            : base(message, ExceptionMethod.None, site, element, inner)
        {}
    }
}
