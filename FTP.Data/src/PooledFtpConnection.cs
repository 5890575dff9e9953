/*
 * Wraps one pooled FTP connection that owns its own copy of the connector and FtpClient, and
 * checks the link each time the client is requested. The Client getter sends a NOOP first. On a
 * 421 reply or a timed-out or aborted socket, it reconnects before handing the client out.
 */
using System.Net.FtpClient;
using System.Net.Sockets;
using System.IO;

namespace FTP.Data
{
    public class PooledFtpConnection : PooledConnection
    {
        FtpClient _client;
        public FtpClient Client
        {
            get
            {
                try
                {
                    // Caught failures that match none of the conditions below are swallowed, and
                    // the client is returned as it is.
                    _client.NoOp();
                }
                catch (FtpCommandException ex)
                {
                    // 421 is the FTP reply for a service closing its control connection, so the
                    // session is dropped and opened again.
                    if (ex.CompletionCode == "421")
                    {
                        _client.Disconnect();
                        _client.Connect();
                    }
                }
                catch (SocketException sckEx)
                {
                    if (sckEx.SocketErrorCode == SocketError.TimedOut || sckEx.SocketErrorCode == SocketError.ConnectionAborted)
                        _client.Connect();
                }
                catch (IOException ioEx)
                {
                    if (ioEx.InnerException is SocketException)
                    {
                        if ((ioEx.InnerException as SocketException).SocketErrorCode == SocketError.TimedOut || (ioEx.InnerException as SocketException).SocketErrorCode == SocketError.ConnectionAborted)
                        {
                            _client.Connect();
                        }
                    }
                }
                return _client;
            }
        }
        public PooledFtpConnection(FtpConnector connector)
            : base(connector)
        {
            // Duplicating gives each pooled connection its own connector and client rather than
            // sharing the caller's, and Connector is set to that copy.
            FtpConnector newConnection = connector.Duplicate();
            Connector = newConnection;
            _client = newConnection.FtpClient;
        }
        private void Client_InvalidCertificate(FtpChannel c, InvalidCertificateInfo e)
        {
            FtpConnector connector = Connector as FtpConnector;
            // A certificate is accepted only when HasValidateCertificate is set to true; a null or
            // false value leaves e.Ignore unchanged.
            if (connector.HasValidateCertificate.HasValue)
            {
                if (connector.HasValidateCertificate.Value)
                {
                    e.Ignore = true;
                }
            }
        }

    }
}
