/*
 * Wraps an SFTP client taken from a duplicate of the given connector, so a pool can hand out SFTP
 * sessions. The constructor duplicates the connector, takes the duplicate's client, hooks host-key
 * events and writes connection lines to the transcript. The Client getter probes the session with
 * an existence check on the root path and connects when the probe reports the client is not
 * connected, so callers can use the client without calling Connect first.
 */
using System;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Renci.SshNet.Common;

namespace FTP.Data
{
    public class PooledSftpConnection : PooledConnection
    {
        #region Methods

        private SftpClient _client;

        private SshConnector _connector;

        public SftpClient Client
        {
            get
            {
                try
                {
                    // Only SshConnectionException is caught. A reconnect happens only when the
                    // message matches exactly; any other message is swallowed and the client is
                    // returned as is.
                    _client.Exists("/");
                }
                catch (SshConnectionException e)
                {
                    // check the message and see if it's because the client hasn't been connected. 
                    // If so, connect it.
                    if (e.Message.Equals("Client not connected."))
                    {
                        _client.Connect();
                    }
                }
                return _client;
            }
        }

        public void Connect()
        {
            _client.Connect();
        }

        #endregion Methods

        #region Constructors

        public PooledSftpConnection(SshConnector connector) :
            base(connector)
        {
            // The base receives the original connector, while both fields come from the duplicate.
            _connector = connector.Duplicate();
            _client = _connector.SftpClient;

            _client.HostKeyReceived += new EventHandler<HostKeyEventArgs>(Client_HostKeyReceived);

            _connector.Transcript.WriteLine(String.Format("Connecting to {0} port {1}", _connector.Site.Url, _connector.Site.Port));
            _connector.Transcript.WriteLine("Connected to " + _connector.Site.Url);
        }

        private void Client_HostKeyReceived(object sender, HostKeyEventArgs e)
        {
            // The duplicate's own handler has already checked the key against the fingerprint
            // the main connection accepted.
            if (e.CanTrust)
                _connector.Transcript.WriteLine("Accepting host key");
        }

        #endregion Constructors
    }
}
