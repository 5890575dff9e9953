/*
 * Reports a failed login for a site, tagged with ExceptionMethod.Connect and carrying no
 * file-system element.
 */
using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    public class AuthenticationException : ConnectorException
    {
        public AuthenticationException(string message, Site site)
            : base(message, ExceptionMethod.Connect, site, null, null)
        {
        }

        /// <summary>
        /// Keeps the underlying error as the inner exception.
        /// </summary>
        public AuthenticationException(string message, Site site, Exception inner)
            : base(message, ExceptionMethod.Connect, site, null, inner)
        {
        }
    }
}
