/*
 * Wraps an error for a site whose account is not signed up, with no element attached.
 */
using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    public class NotSignedUpException : ConnectorException
    {
        public NotSignedUpException(string message, Site site, Exception inner)
            : base(message, ExceptionMethod.None, site, null, inner)
        {
        }
    }
}
