/*
 * Wraps the underlying error when a site's host cannot be reached, tagged ExceptionMethod.None
 * with no element.
 */
using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    // ================================================================================================================
    // CLASS: UnreachableHostException
    // ================================================================================================================
    public class UnreachableHostException : ConnectorException
    {
        /// <summary>
        /// No constructor here omits the inner exception.
        /// </summary>
        public UnreachableHostException(string message, Site site, Exception inner)
            : base(message, ExceptionMethod.None, site, null, inner)
        {
        }
    }
}
