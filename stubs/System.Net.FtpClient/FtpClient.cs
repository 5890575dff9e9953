// Stand-in for the old System.Net.FtpClient library, which no package registry serves: the members
// FTP.Data calls, under their old names, handing the work on to FluentFTP.
using System.IO;
using System.Net.FtpClient.Proxy;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;

namespace System.Net.FtpClient
{
    public enum FtpSslMode { None, Explicit, Implicit }

    public enum FtpDataChannelType { PassiveRandomPort, ActiveAny }

    public enum FtpFileAccess { Read, Write }

    public enum FtpObjectType { File, Directory, Link, SymbolicLink, BlackHole }

    public class FtpSecurityNotAvailable
    {
        public bool Cancel { get; set; }
    }

    public class FtpChannel
    {
    }

    public class InvalidCertificateInfo
    {
        public X509Certificate SslCertificate { get; set; }

        public bool Ignore { get; set; }
    }

    public delegate void SecurityNotAvailable(FtpSecurityNotAvailable e);

    public delegate void InvalidCertificate(FtpChannel c, InvalidCertificateInfo e);

    public class FtpException : Exception
    {
        public FtpException(string message, Exception inner) : base(message, inner) { }
    }

    public class FtpCommandException : FtpException
    {
        public FtpCommandException(string completionCode, string message, Exception inner) : base(message, inner)
        {
            CompletionCode = completionCode;
        }

        public string CompletionCode { get; private set; }
    }

    public class FtpWorkingDirectory
    {
        public string Name { get; set; }

        public string FullName { get; set; }
    }

    public class FtpListItem
    {
        internal FtpListItem(FluentFTP.FtpListItem item)
        {
            Name = item.Name;
            Type = item.Type == FluentFTP.FtpObjectType.Directory ? FtpObjectType.Directory
                : item.Type == FluentFTP.FtpObjectType.Link ? FtpObjectType.SymbolicLink : FtpObjectType.File;
            Modify = item.Modified;
            Size = item.Size;
            if (item.Chmod > 0)
                Mode = "0" + item.Chmod.ToString("000");
            else if (item.RawPermissions != null && item.RawPermissions.Length == 10)
                Mode = item.RawPermissions;
            Owner = item.RawOwner;
            Group = item.RawGroup;
            LinkPath = item.LinkTarget;
        }

        public string Name { get; private set; }
        public FtpObjectType Type { get; private set; }
        public DateTime Modify { get; private set; }
        public long Size { get; private set; }
        public string Mode { get; private set; }
        public string Owner { get; private set; }
        public string Group { get; private set; }
        public string LinkPath { get; private set; }
    }

    /// <summary>
    /// A file's data connection; closing it reads the server's transfer reply.
    /// </summary>
    public class FtpDataStream : Stream
    {
        private readonly Stream _inner;
        private readonly FluentFTP.FtpClient _client;
        private bool _closed;

        internal FtpDataStream(Stream inner, FluentFTP.FtpClient client)
        {
            _inner = inner;
            _client = client;
        }

        public override bool CanRead { get { return _inner.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return _inner.CanWrite; } }
        public override long Length { get { return _inner.Length; } }
        public override long Position { get { return _inner.Position; } set { throw new NotSupportedException(); } }
        public override void Flush() { _inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return FtpClient.Call(() => _inner.Read(buffer, offset, count)); }
        public override void Write(byte[] buffer, int offset, int count) { FtpClient.Call(() => { _inner.Write(buffer, offset, count); return 0; }); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        public override void Close()
        {
            if (_closed)
                return;
            _closed = true;
            _inner.Close();
            FtpClient.Call(() => _client.GetReply());
            base.Close();
        }
    }

    public class FtpClient : IDisposable
    {
        private readonly string _user;
        private readonly string _password;
        private readonly string _host;
        private FluentFTP.FtpClient _client;

        public FtpClient(string user, string password, string host, int port)
        {
            _user = user;
            _password = password;
            _host = host;
            Port = port;
        }

        public event SecurityNotAvailable SecurityNotAvailable;

        public event InvalidCertificate InvalidCertificate;

        public int Port { get; set; }
        public string ClientName { get; set; }
        public FtpSslMode SslMode { get; set; }
        public bool DataChannelEncryption { get; set; }
        public FtpDataChannelType DataChannelType { get; set; }
        public ProxyType ProxyType { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public Func<string, string> LogMessage { get; set; }

        public bool Connected
        {
            get { return _client != null && _client.IsConnected; }
        }

        public string System
        {
            get { return _client == null ? string.Empty : _client.SystemType ?? string.Empty; }
        }

        public FtpWorkingDirectory CurrentDirectory
        {
            get
            {
                string path = Call(() => _client.GetWorkingDirectory());
                return new FtpWorkingDirectory { FullName = path, Name = path == "/" ? string.Empty : path.Substring(path.TrimEnd('/').LastIndexOf('/') + 1) };
            }
        }

        /// <summary>
        /// Builds the FluentFTP client from the settings, with the proxy class they name, and connects.
        /// </summary>
        public void Connect()
        {
            if (_client != null)
                _client.Dispose();
            if (ProxyType == ProxyType.None)
                _client = new FluentFTP.FtpClient(_host, _user, _password, Port);
            else
            {
                var profile = new FtpProxyProfile
                {
                    ProxyHost = ProxyHost,
                    ProxyPort = ProxyPort,
                    ProxyCredentials = string.IsNullOrEmpty(ProxyUsername) ? null : new NetworkCredential(ProxyUsername, ProxyPassword),
                    FtpHost = _host,
                    FtpPort = Port,
                    FtpCredentials = new NetworkCredential(_user, _password)
                };
                _client = ProxyType == ProxyType.Socks5 ? new FtpClientSocks5Proxy(profile)
                    : ProxyType == ProxyType.Socks4a ? (FluentFTP.FtpClient)new FtpClientSocks4aProxy(profile) : new FtpClientSocks4Proxy(profile);
            }
            _client.Config.EncryptionMode = SslMode == FtpSslMode.Explicit ? FtpEncryptionMode.Explicit
                : SslMode == FtpSslMode.Implicit ? FtpEncryptionMode.Implicit : FtpEncryptionMode.None;
            _client.Config.DataConnectionEncryption = DataChannelEncryption;
            _client.Config.DataConnectionType = DataChannelType == FtpDataChannelType.PassiveRandomPort ? FtpDataConnectionType.PASV : FtpDataConnectionType.AutoActive;
            _client.ValidateCertificate += OnValidateCertificate;
            _client.LegacyLogger = Log;
            try
            {
                Call(() => { _client.Connect(); return 0; });
            }
            catch (TimeoutException)
            {
                // FluentFTP retries an unreachable host until it times out; the old library reported a socket error.
                throw new Sockets.SocketException((int)Sockets.SocketError.TimedOut);
            }
        }

        public void Disconnect()
        {
            if (_client != null)
                Call(() => { _client.Disconnect(); return 0; });
        }

        public void NoOp()
        {
            Call(() => _client.Noop());
        }

        public FtpListItem[] GetListing(string path)
        {
            return Call(() => Array.ConvertAll(_client.GetListing(path), item => new FtpListItem(item)));
        }

        public FtpListItem GetObjectInfo(string path)
        {
            return Call(() =>
            {
                FluentFTP.FtpListItem item = _client.GetObjectInfo(path);
                return item == null ? null : new FtpListItem(item);
            });
        }

        public void SetWorkingDirectory(string path)
        {
            Call(() => { _client.SetWorkingDirectory(path); return 0; });
        }

        public bool DirectoryExists(string path)
        {
            return Call(() => _client.DirectoryExists(path));
        }

        public void CreateDirectory(string path)
        {
            Call(() => _client.CreateDirectory(path));
        }

        public void Rename(string path, string dest)
        {
            Call(() => { _client.Rename(path, dest); return 0; });
        }

        public void RemoveDirectory(string path)
        {
            Call(() => { _client.DeleteDirectory(path); return 0; });
        }

        public void RemoveFile(string path)
        {
            Call(() => { _client.DeleteFile(path); return 0; });
        }

        public void SetPermissions(string path, string mode)
        {
            Call(() => { _client.Chmod(path, int.Parse(mode)); return 0; });
        }

        public FtpDataStream OpenFile(string path, FtpFileAccess access)
        {
            return Call(() => new FtpDataStream(access == FtpFileAccess.Read ? _client.OpenRead(path) : _client.OpenWrite(path), _client));
        }

        public void Dispose()
        {
            if (_client != null)
                _client.Dispose();
        }

        /// <summary>
        /// Runs a FluentFTP call, giving its errors the old library's types; socket and IO errors pass as they are.
        /// </summary>
        internal static T Call<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (FluentFTP.Exceptions.FtpCommandException ex)
            {
                throw new FtpCommandException(ex.CompletionCode, ex.Message, ex);
            }
            catch (FluentFTP.Exceptions.FtpException ex)
            {
                if (ex.InnerException is IOException || ex.InnerException is Sockets.SocketException)
                    throw ex.InnerException;
                throw new FtpException(ex.Message, ex);
            }
        }

        private void OnValidateCertificate(FluentFTP.Client.BaseClient.BaseFtpClient control, FtpSslValidationEventArgs e)
        {
            if (e.PolicyErrors == SslPolicyErrors.None)
            {
                e.Accept = true;
                return;
            }
            var info = new InvalidCertificateInfo { SslCertificate = e.Certificate };
            if (InvalidCertificate != null)
                InvalidCertificate(new FtpChannel(), info);
            e.Accept = info.Ignore;
        }

        /// <summary>
        /// Hands commands and replies to LogMessage, replies marked with "> " as it expects.
        /// </summary>
        private void Log(FtpTraceLevel level, string message)
        {
            if (LogMessage == null)
                return;
            if (message.StartsWith("Command:"))
                LogMessage("# " + message.Substring(8).Trim());
            else if (message.StartsWith("Response:"))
                LogMessage("> " + message.Substring(9).Trim());
        }
    }
}

namespace System.Net.FtpClient.Proxy
{
    public enum ProxyType { None, Socks4, Socks4a, Socks5 }
}
