/*
 * Looks up a protocol from a port, a scheme, an identifier or a connector by scanning one shared
 * list in a fixed order. Each lookup returns the first match, or null when nothing matches. The
 * order matters where values overlap: Azure comes before S3, so it wins for port 443 and for the
 * "https" scheme.
 */
using System.Collections.Generic;

namespace FTP.Data
{
    public class ProtocolFactory
    {
        #region Properties

        /// <summary>
        /// Filled on the first read of KnownProtocols; callers share, and can change, the same
        /// list.
        /// </summary>
        private static List<Protocol> knownProtocols;
        public static List<Protocol> KnownProtocols
        {
            get
            {
                // Not locked, so two first reads on different threads may each build a list.
                if (knownProtocols == null)
                    knownProtocols = new List<Protocol> { Protocol.Ftp, Protocol.Sftp, Protocol.Azure, Protocol.S3, Protocol.Local };
                return knownProtocols;
            }
        }

        #endregion
        
        #region Public Methods

        public static Protocol GetDefaultProtocol(int port)
        {
            foreach (Protocol protocol in KnownProtocols)
            {
                // Port 443 returns Azure, 21 FTP, 22 SFTP and 0 Local; other ports return null.
                if (protocol.DefaultPort == port)
                    return protocol;
            }

            return null;
        }

        public static Protocol ForScheme(string scheme)
        {
            foreach (Protocol protocol in KnownProtocols)
            {
                // Either scheme form matches, so "ftps" returns FTP.
                if (protocol.Scheme == scheme || protocol.SecureScheme == scheme)
                    return protocol;
            }
            return null;
        }

        public static Protocol ForName(string identifier)
        {
            foreach (Protocol protocol in KnownProtocols)
            {
                if (protocol.Identifier == identifier)
                    return protocol;
            }

            return null;
        }

        public static Protocol ForConnector(Connector connector)
        {
            foreach (Protocol protocol in KnownProtocols)
            {
                // Builds a new connector for each protocol just to compare exact runtime types; a
                // subclass of a connector type does not match.
                if (protocol.Connector.GetType() == connector.GetType())
                    return protocol;
            }

            return null;
        }

        #endregion
    }
}
