/*
 * Exception that signals the network cannot be reached; it adds nothing beyond the three standard
 * Exception constructors.
 */
using System;

namespace FTP.Data.Connectors.Exceptions
{
    public class NetworkUnavailableException : Exception
    {
        public NetworkUnavailableException() { }
        public NetworkUnavailableException(string message)
            : base(message) { }
        public NetworkUnavailableException(string message, Exception inner)
            : base(message, inner) { }
    }
}
