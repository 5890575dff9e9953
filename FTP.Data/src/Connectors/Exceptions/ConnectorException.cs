/*
 * Exception thrown by connectors that can also carry the failing site, file-system element and
 * operation kind next to the message and inner exception. Two message constants are kept for an
 * empty passphrase and for an invalid SSH private key.
 */
using System;
using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    public class ConnectorException : Exception
    {
        public const string EmptyPassphrase = "Empty passphrase";
        public const string InvalidSshPrivateKey = "Invalid Ssh Private Key";

        public Site Site { get; private set; }
        public FSElement Element { get; private set; }
        public ExceptionMethod Method { get; private set; }
        public ConnectorException() { }
        public ConnectorException(string message)
            : base(message) { }
        public ConnectorException(string message, Exception inner)
            : base(message, inner) { }
        /// <summary>
        /// Only this constructor fills Site, Element and Method; the other constructors leave them
        /// unset.
        /// </summary>
        public ConnectorException(string message, ExceptionMethod method, Site site, FSElement element, Exception inner)
            : base(message, inner)
        {
            Method = method;
            Element = element;
            Site = site;
        }
    }
}
