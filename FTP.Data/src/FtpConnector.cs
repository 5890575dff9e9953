/*
 * Connects to an FTP or FTPS server through the System.Net.FtpClient library and mirrors its
 * listings and commands onto the FSFolder/FSFile tree used by the rest of the program. Connect
 * validates the Site and builds a client through PrepareConnection, attaches the log and
 * certificate handlers, connects, and then fixes the root and current working directory; when
 * KeepAlive is set, a timer sends NOOP every 15 seconds. Most public operations hold _lock around
 * the single _ftpClient and share one recovery pattern: a non-FTP exception or a 42x reply causes
 * one Reconnect and one repeat with retry false, and any other failure goes through
 * HandleFtpCommandException and ThrowException. For parallel work, up to four PooledFtpConnection
 * entries are kept in a list that Duplicate shares with the connectors it creates. A user's
 * certificate decision is cached by hash so that the same certificate is not asked about twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.FtpClient;
using FTP.Managers;
using FTP.Data.Connectors.Events;
using FTP.Data.Connectors.Exceptions;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Reflection;

namespace FTP.Data
{
    /// <summary>
    /// Holds one control client for all listing and file commands, so the calls that use it are
    /// serialized through _lock rather than run in parallel on the same socket.
    /// </summary>
    public class FtpConnector : Connector
    {
        /// <summary>
        /// Guards _ftpClient commands, CurrentPWD updates and the pool list; C# locks are
        /// reentrant, so List and RetrieveChilds can take it again while SetWorkingDirectory
        /// already holds it.
        /// </summary>
        private object _lock = new object();
        private FtpClient _ftpClient;
        /// <summary>
        /// Null whenever keep-alive is off; CleanKeepAliveTimer and StartSendingKeepAlive are the
        /// only places that replace it.
        /// </summary>
        private Timer _keepAliveTimer;
        /// <summary>
        /// Created lazily by GetPooledConnection and handed by reference to duplicates, so the
        /// limit of four entries applies across all of them.
        /// </summary>
        private List<PooledFtpConnection> _pooledConnections;

        public FtpClient FtpClient
        {
            get { return _ftpClient; }
        }

        public override bool IsConnected
        {
            get
            {
                return _ftpClient != null && _ftpClient.Connected;
            }
        }

        /// <summary>
        /// Null until the user has answered a certificate prompt; afterwards it holds that answer,
        /// which applies only to the certificate whose hash is in _decidedCertificate.
        /// </summary>
        public bool? HasValidateCertificate { get; set; }

        /// <summary>
        /// Hash string of the certificate the cached answer belongs to, compared against each new
        /// certificate before any prompt.
        /// </summary>
        private string _decidedCertificate;

        public event EventHandler<SslCertificateReceivedEventArgs> SslCertificateReceived;

        /// <summary>
        /// Recomputed from the server's system string on every read: an exact Windows_NT match or
        /// the emulation marker gives WindowsNT, a string containing UNIX (for example "UNIX Type:
        /// L8") gives Unix, and anything else, including not being connected, gives Other. It is
        /// used to skip chmod on Windows servers.
        /// </summary>
        public FtpServerType ServerType
        {
            get
            {
                if (IsConnected)
                {
                    if (_ftpClient.System.Equals("Windows_NT") || _ftpClient.System.Contains("emulated by FileZilla"))
                    { return FtpServerType.WindowsNT; }
                    else if (_ftpClient.System.Contains("UNIX"))
                    { return FtpServerType.Unix; }
                    else
                    { return FtpServerType.Other; }
                }
                return FtpServerType.Other;
            }
        }

        /// <summary>
        /// The setter stores the flag in the base class first, so the getter used in the check
        /// below already returns the new value.
        /// </summary>
        public override bool KeepAlive
        {
            get
            {
                return base.KeepAlive;
            }
            set
            {
                base.KeepAlive = value;

                if (KeepAlive == false)
                {
                    CleanKeepAliveTimer();
                }
                else
                {
                    // This may run while disconnected; SendKeepAlive checks IsConnected on every
                    // tick, so nothing is sent until a connection exists.
                    StartSendingKeepAlive();
                }
            }
        }

        #region Internal functions to retrieve FSElement informations

        /// <summary>
        /// Adds the server listing of a directory to its Childs and does nothing for a file
        /// element. Symbolic links become FSFolder entries carrying LinkPath, whatever they point
        /// to, and GetLinkTarget resolves them later. Recursion stops at links, so a link that
        /// points back to an ancestor cannot make the walk endless.
        /// </summary>
        private void InternalRetrieveChilds(FSElement element, bool recurse)
        {
            if (element is FSDirectory)
            {
                var parent = (FSDirectory)element;
                // A trailing slash is added and then a doubled one collapsed: "/" becomes "/" and
                // "/pub" becomes "/pub/".
                string path = element.FullPath + "/";
                path = path.Replace("//", "/");
                foreach (FtpListItem item in _ftpClient.GetListing(path))
                {
                    // Dot entries, black holes and plain Link items are dropped, so only real
                    // folders, files and symbolic links enter the tree.
                    if (item.Name != "." && item.Name != ".." && item.Type != FtpObjectType.BlackHole && item.Type != FtpObjectType.Link)
                    {
                        FSElement newElement;
                        string folderPath = parent.FolderPath + PathSeparator + item.Name;
                        if (item.Type == FtpObjectType.Directory)
                        {
                            newElement = new FSFolder(item.Name, folderPath);
                        }
                        else if (item.Type == FtpObjectType.SymbolicLink)
                        {
                            newElement = new FSFolder(item.Name, folderPath);
                            newElement.LinkPath = item.LinkPath;
                        }
                        else
                        {
                            newElement = new FSFile(item.Name, folderPath);
                            newElement.Extension = Utils.GetExtension(newElement.Name);
                        }

                        // A leading dot marks the entry hidden, as in Unix listings; ".profile" is
                        // hidden and "profile" is not.
                        if (newElement.Name.StartsWith("."))
                        { newElement.Hidden = true; }

                        newElement.ModificationDate = item.Modify;
                        // The listing supplies only a modification time, so it fills both dates.
                        newElement.CreationDate = item.Modify;
                        newElement.Parent = parent;
                        newElement.Size = item.Size;
                        newElement.Right = new FSRight(item.Mode);
                        newElement.Owner = item.Owner;
                        newElement.Group = item.Group;
                        // The child is attached before any recursion, so deeper levels see a
                        // parent chain that is already complete.
                        parent.AddChild(newElement);

                        if (recurse == true && newElement is FSFolder && !newElement.IsSymLink)
                        {
                            InternalRetrieveChilds(newElement, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes depth first. It lists one level, removes each file and subfolder, and only then
        /// removes the directory itself, so the directory is empty by the time RemoveDirectory
        /// runs.
        /// </summary>
        private void InternalDeleteDir(FSDirectory folder)
        {
            // A link is removed as a file, so the folder it points to keeps its content.
            if (folder.IsSymLink)
            {
                _ftpClient.RemoveFile(folder.FullPath);
                return;
            }
            // Only this level is fetched; each subfolder lists itself when the recursive call
            // reaches it.
            InternalRetrieveChilds(folder, false);

            if (folder.Childs.Count > 0)
            {
                for (int i = 0; i < folder.Childs.Count; i++)
                {
                    var child = folder.Childs.ElementAt(i);
                    if (child is FSFile)
                    {
                        InternalDeleteFile(child as FSFile);
                    }
                    else
                    {
                        InternalDeleteDir(child as FSFolder);
                    }
                }
                // The local children are cleared only after all server deletions succeed; a thrown
                // error leaves them in place.
                folder.Childs.Clear();
            }
            _ftpClient.RemoveDirectory(folder.FullPath);
        }

        private void InternalDeleteFile(FSFile file)
        {
            _ftpClient.RemoveFile(file.FullPath);
        }

        /// <summary>
        /// chmod is skipped on Windows-type servers. SetPermissions makes the same check before it
        /// calls this method.
        /// </summary>
        private void InternalSetPermissions(FSElement element, string mode)
        {
            if (ServerType != FtpServerType.WindowsNT)
            {
                _ftpClient.SetPermissions(element.FullPath, mode);
            }
        }

        #endregion

        /// <summary>
        /// A null site returns silently. Site must be assigned before PrepareConnection, which
        /// reads it, and the event handlers must be attached before Connect, because the TLS
        /// negotiation inside Connect can raise them.
        /// </summary>
        public override void Connect(FTP.Managers.Site site)
        {
            if (site == null)
            { return; }

            // Display informations about library
            AssemblyName ftpClientLibraryName = Assembly.LoadFrom(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\System.Net.FtpClient.dll").GetName();
            // Reads the library DLL beside this assembly only for its name and version, which open
            // the transcript before any server traffic.
            Transcript.WriteLine("Ftp (" + ftpClientLibraryName.Name + " " + ftpClientLibraryName.Version.ToString() + " (e352fa4ebb54))");
            Transcript.WriteLine(string.Empty);

            #region Check for already connected server
            ConnectionAvailable();
            #endregion

            try
            {
                Site = site;
                // Site is assigned first because PrepareConnection validates and reads it.
                _ftpClient = PrepareConnection();

                #region Listen to distant server replies/messages
                // Every library log line from now on passes through TranscriptMessage and is
                // labelled there.
                _ftpClient.LogMessage = TranscriptMessage;
                #endregion

                if (_ftpClient != null)
                {
                    _ftpClient.SecurityNotAvailable += FtpClient_SecurityNotAvailable;
                    _ftpClient.InvalidCertificate += FtpClient_InvalidCertificate;
                    _ftpClient.ClientName = "Steed";
                    _ftpClient.Connect();

                    if (KeepAlive == true)
                    {
                        // Start sending keep alive
                        StartSendingKeepAlive();
                    }

                    // Listeners learn of the connection before the root and working directory are
                    // set.
                    OnConnected(new ConnectedToHostEventArgs(Site));

                    #region Set root directory
                    // Records the server's login directory as RootPwd the first time only. After
                    // that, an empty Site.RootDir lists the root, while a configured RootDir goes
                    // through the string overload, which falls back to the root on a 550 reply.
                    SetRootDirectory();
                    if (string.IsNullOrEmpty(Site.RootDir))
                    {
                        SetWorkingDirectory(RootPwd, true, true);
                    }
                    else
                    {
                        SetWorkingDirectory(Site.RootDir, true);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors are mapped by type. An ArgumentException becomes WrongParameterException,
                // named by ParamName or else by its message. Command replies go to the
                // authentication check. A SocketException, whether thrown directly or wrapped in
                // an IOException, goes to the unreachable-host check. Anything else goes to
                // ThrowException.
                if (ex is ArgumentException)
                {
                    var argEx = ex as ArgumentException;
                    string arg = argEx.ParamName;
                    if (string.IsNullOrEmpty(arg)) { arg = ex.Message; }
                    throw new WrongParameterException("Invalid parameter", Site, arg, ex);
                }
                else if (ex is FtpCommandException)
                {
                    HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.Connect, null);
                }
                else if (ex is System.Net.Sockets.SocketException)
                {
                    HandleSocketException((System.Net.Sockets.SocketException)ex, ExceptionMethod.Connect);
                }
                else if (ex is System.IO.IOException && ((System.IO.IOException)ex).InnerException is System.Net.Sockets.SocketException)
                {
                    HandleSocketException((System.Net.Sockets.SocketException)ex.InnerException, ExceptionMethod.Connect);
                }
                else
                {
                    ThrowException(ex, ExceptionMethod.Connect);
                }
            }
        }

        /// <summary>
        /// Prepares an connection but does not connect. This is usefull when you need to establish muliple connections in parallel.
        /// </summary>
        /// <returns></returns>
        public FtpClient PrepareConnection()
        {
            // Site.Url is trimmed in place, so the stored Site keeps the trimmed host.
            if (string.IsNullOrEmpty(Site.Url)) { throw new WrongParameterException("The host parameter can be null or empty.", Site, "host"); }
            else { Site.Url = Site.Url.Trim(); }

            // Accepts ports 1 to 65535; 0 and negative values are rejected.
            if (this.Site.Port <= 0 || this.Site.Port > 65535) { throw new WrongParameterException("The port parameter must have a value between 0 and 65535.", Site, "port"); }

            string loginLocal = string.Empty;
            // An empty login falls back to anonymous access with a fixed placeholder password;
            // values that are given are trimmed.
            if (string.IsNullOrEmpty(Site.Login)) { loginLocal = "anonymous"; } else { loginLocal = Site.Login.Trim(); }
            string passwordLocal = string.Empty;
            if (string.IsNullOrEmpty(Site.Password)) { passwordLocal = "SteedAnonymous"; } else { passwordLocal = Site.Password.Trim(); }

            #region Create FtpClient
            var connectedFtpClient = new FtpClient(loginLocal, passwordLocal, Site.Url, Site.Port);
            #endregion

            #region Setup proxy
            if (Configuration != null)
            {
                // Maps the program's proxy enum onto the library's enum one to one; an unknown
                // value means no proxy.
                switch (Configuration.ProxyType)
                {
                    case ProxyType.None:
                        connectedFtpClient.ProxyType = System.Net.FtpClient.Proxy.ProxyType.None;
                        break;
                    case ProxyType.Socks4:
                        connectedFtpClient.ProxyType = System.Net.FtpClient.Proxy.ProxyType.Socks4;
                        break;
                    case ProxyType.Socks4a:
                        connectedFtpClient.ProxyType = System.Net.FtpClient.Proxy.ProxyType.Socks4a;
                        break;
                    case ProxyType.Socks5:
                        connectedFtpClient.ProxyType = System.Net.FtpClient.Proxy.ProxyType.Socks5;
                        break;
                    default:
                        connectedFtpClient.ProxyType = System.Net.FtpClient.Proxy.ProxyType.None;
                        break;
                }
                // The host, port and credentials are copied even when the type is None.
                connectedFtpClient.ProxyHost = Configuration.ProxyHost;
                connectedFtpClient.ProxyPort = Configuration.ProxyPort;
                connectedFtpClient.ProxyUsername = Configuration.ProxyUsername;
                connectedFtpClient.ProxyPassword = Configuration.ProxyPassword;
            }
            #endregion

            #region TransferMode-Encryption between data and control channels
            // Passive is chosen whenever the site asks for it, and also when a proxy is set and
            // the site has passive switched off. Every other case uses active mode.
            if (Site.UsePassiveMode == true || (connectedFtpClient.ProxyType != System.Net.FtpClient.Proxy.ProxyType.None && Site.UsePassiveMode == false))
            {
                connectedFtpClient.DataChannelType = FtpDataChannelType.PassiveRandomPort;
            }
            else
            {
                connectedFtpClient.DataChannelType = FtpDataChannelType.ActiveAny;
            }
            // Explicit and Implicit both encrypt the data channel too. Implicit also swaps the
            // protocol's default port for the implicit-TLS port 990, on the client only; Site.Port
            // keeps its value. Any other mode sends everything in plain text.
            if (Site.SslMode == SslMode.Explicit)
            {
                connectedFtpClient.SslMode = FtpSslMode.Explicit;
                connectedFtpClient.DataChannelEncryption = true;
            }
            else if (Site.SslMode == SslMode.Implicit)
            {
                connectedFtpClient.DataChannelEncryption = true;
                connectedFtpClient.SslMode = FtpSslMode.Implicit;
                Protocol protocol = ProtocolFactory.ForName(Site.Protocol);
                if (Site.Port == protocol.DefaultPort)
                { connectedFtpClient.Port = 990; }
            }
            else
            {
                connectedFtpClient.DataChannelEncryption = false;
                connectedFtpClient.SslMode = FtpSslMode.None;
            }
            #endregion

            return connectedFtpClient;
        }

        /// <summary>
        /// Builds a second, already connected connector for the same Site object. PrepareConnection
        /// runs on this instance, so the new client also takes this connector's proxy settings. Its
        /// certificate handler never prompts: it accepts only a certificate this connector has
        /// already accepted with the same hash, and otherwise leaves Ignore as it was. No
        /// SecurityNotAvailable handler is attached to it.
        /// </summary>
        public FtpConnector Duplicate()
        {
            var connector = new FtpConnector();
            connector.Site = this.Site;
            connector._ftpClient = PrepareConnection();

            // Duplicates only reuse a certificate decision already cached here, for the same
            // certificate; otherwise Ignore stays at its default.
            connector._ftpClient.InvalidCertificate += (c, e) =>
            {
                if (HasValidateCertificate.HasValue && e.SslCertificate.GetCertHashString() == _decidedCertificate)
                {
                    if (HasValidateCertificate.Value)
                    {
                        e.Ignore = true;
                    }
                }
            };

            // Log lines of the duplicate are labelled by the duplicate, so they reach its own
            // transcript.
            connector._ftpClient.LogMessage = connector.TranscriptMessage;
            connector._ftpClient.ClientName = "Steed";

            connector._ftpClient.Connect();

            // The pool list is shared, not copied, so connections taken or released through either
            // connector are seen by both.
            connector._pooledConnections = _pooledConnections;

            return connector;
        }

        /// <summary>
        /// Errors from the library's Disconnect are swallowed. The finally block still stops the
        /// keep-alive timer and raises Disconnected, so listeners are told even when the server
        /// side failed.
        /// </summary>
        public override void Disconnect()
        {
            if (!IsConnected || _ftpClient == null)
            { return; }

            lock (_lock)
            {
                try
                {
                    _ftpClient.Disconnect();
                }
                catch (Exception)
                {
                }
                finally
                {
                    CleanKeepAliveTimer();
                    OnDisconnected(new DisconnectFromHostEventArgs(Site));
                }
            }
        }

        #region Implementation abstract function of Connector

        /// <summary>
        /// Lists under _lock. If the first attempt fails with a connection-type error, the
        /// connector reconnects and calls itself once with retry false, and a second failure is
        /// then reported.
        /// </summary>
        public override void RetrieveChilds(FSElement element, bool recurse, bool retry = true)
        {
            lock (_lock)
            {
                try
                {
                    InternalRetrieveChilds(element, recurse);
                }
                catch (Exception ex)
                {
                    // The condition retries on any non-FTP error, such as a socket failure, and on
                    // command replies beginning with 42, FTP's transient connection failures. For
                    // example 421 or 426 is retried once, while 550 goes straight to error
                    // mapping.
                    if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                    {
                        // Connection failed, automatically retry connection
                        Reconnect(ExceptionMethod.List, element);
                        RetrieveChilds(element, recurse, false);
                    }
                    else
                    {
                        if (ex is FtpCommandException)
                        {
                            HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.List, element);
                        }
                        ThrowException(ex, ExceptionMethod.List, element);
                    }
                }
            }
        }

        /// <summary>
        /// Derives the parent from the path text alone and returns null for the root. Example with
        /// "/" as separator: "/pub/docs" gives the folder "pub" at "/pub", and "/pub" gives the
        /// root "/" with an empty name. A path with no separator makes Substring throw, and the
        /// method then returns null.
        /// </summary>
        public override FSDirectory RetrieveParent(FSElement element, bool list = true)
        {
            FSDirectory parentFolder = null;

            if (element.FullPath == PathSeparator)
            {
                return null;
            }

            try
            {
                string parentPath = element.FullPath.Substring(0, element.FullPath.LastIndexOf(PathSeparator));
                if (string.IsNullOrEmpty(parentPath))
                { parentPath = PathSeparator; }
                parentFolder = new FSFolder(parentPath.Substring(parentPath.LastIndexOf(PathSeparator) + 1), parentPath);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            // Listing moves the server's working directory to the parent. Any failure is swallowed
            // and leaves the parent with no children instead of raising an error.
            if (list)
            {
                lock (_lock)
                {
                    try
                    {
                        SetWorkingDirectory(parentFolder, true, true);
                    }
                    catch (Exception)
                    {
                        if (parentFolder.Childs != null)
                        { parentFolder.Childs.Clear(); }
                    }
                }
            }
            return parentFolder;
        }

        /// <summary>
        /// Clears and refills CurrentPWD; the nested lock inside RetrieveChilds is the same
        /// reentrant lock.
        /// </summary>
        public override void List()
        {
            lock (_lock)
            {
                CurrentPWD.Childs.Clear();
                RetrieveChilds(CurrentPWD, false);
            }
        }

        /// <summary>
        /// Changes directory by path and then builds a fresh FSFolder from the directory the server
        /// reports, so relative paths and ".." arrive resolved. A 550 reply after the retry falls
        /// back to RootPwd. On each path that does not throw, the method ends by listing the new
        /// directory.
        /// </summary>
        protected override void SetWorkingDirectory(string newDirectory, bool retry = true)
        {
            // Transform directory path as FSFolder
            FSFolder folder = null;

            try
            {
                _ftpClient.SetWorkingDirectory(newDirectory);

                // Get properties from FtpCliend and save them in folder
                var actualDirectory = _ftpClient.CurrentDirectory;
                folder = new FSFolder(actualDirectory.Name, actualDirectory.FullName);
                // The root gets no metadata lookup, so its dates and rights keep the FSFolder
                // defaults.
                if (folder.FullPath != "/")
                {
                    var folderInfo = _ftpClient.GetObjectInfo(folder.FullPath);
                    folder.ModificationDate = folderInfo.Modify;
                    folder.CreationDate = folderInfo.Modify;
                    // The folder is detached; nothing links it back to the tree it was reached
                    // from.
                    folder.Parent = null;
                    folder.Size = folderInfo.Size;
                    folder.Right = new FSRight(folderInfo.Mode);
                    folder.Owner = folderInfo.Owner;
                    folder.Group = folderInfo.Group;
                }
                CurrentPWD = folder;
                CurrentPWD.Childs.Clear();
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.List, folder);
                    SetWorkingDirectory(newDirectory, false);
                }
                else
                {
                    // Probably the folder doesn't exist, so fall back to the root folder
                    if (ex is FtpCommandException && ((FtpCommandException)ex).CompletionCode == "550")
                    {
                        SetWorkingDirectory(RootPwd, true, true);
                    }
                    else
                    {
                        if (ex is FtpCommandException)
                        {
                            HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.List, null);
                        }
                        ThrowException(ex, ExceptionMethod.List);
                    }
                }
            }

            // List content of the folder if needed
            lock (_lock)
            {
                // This listing follows even after the root fallback above, which already lists the
                // root.
                this.List();
            }
        }

        /// <summary>
        /// Changes directory to an existing FSDirectory and refreshes its metadata in place,
        /// keeping its Parent, before it becomes CurrentPWD. The retry test written with
        /// StartsWith("42") matches the same replies as the character checks used elsewhere.
        /// </summary>
        public override void SetWorkingDirectory(FSDirectory folder, bool retry = true, bool reListContent = true)
        {
            try
            {
                lock (_lock)
                {
                    _ftpClient.SetWorkingDirectory(folder.FullPath);

                    if (folder.FullPath != "/")
                    {
                        var folderInfo = _ftpClient.GetObjectInfo(folder.FullPath);
                        folder.ModificationDate = folderInfo.Modify;
                        folder.CreationDate = folderInfo.Modify;
                        folder.Parent = folder.Parent;
                        folder.Size = folderInfo.Size;
                        folder.Right = new FSRight(folderInfo.Mode);
                        folder.Owner = folderInfo.Owner;
                        folder.Group = folderInfo.Group;
                    }
                    CurrentPWD = folder;
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode.StartsWith("42") == true))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.List, folder);
                    SetWorkingDirectory(folder, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.List, folder);
                    }
                    ThrowException(ex, ExceptionMethod.List, folder);
                }
            }
            // Should list content be re-listed ?
            if (reListContent)
            {
                lock (_lock)
                {
                    CurrentPWD.Childs.Clear();
                    this.List();
                }
            }
        }

        public override FSDirectory GetWorkingDirectory()
        {
            return CurrentPWD;
        }

        public override FSDirectory GetRootDirectory()
        {
            return this.RootPwd;
        }

        /// <summary>
        /// The duplicate check looks only at folders already listed in CurrentPWD, compared by
        /// exact name, and the new folder is parented to CurrentPWD. The caller must therefore give
        /// a FullPath inside the working directory. Dates are the local clock, because the server
        /// is not asked.
        /// </summary>
        public override void CreateDir(FSDirectory folder, bool retry = true)
        {
            lock (_lock)
            {
                foreach (FSElement child in CurrentPWD.ChildsFolders)
                {
                    if (((FSFolder)child).Name == folder.Name)
                    {
                        throw new FileAlreadyExistsException("File already exists", Site, folder);
                    }
                }
            }

            try
            {
                lock (_lock)
                {
                    _ftpClient.CreateDirectory(folder.FullPath);

                    folder.CreationDate = DateTime.Now;
                    folder.ModificationDate = DateTime.Now;
                    folder.Parent = CurrentPWD;
                    folder.Right = new FSRight();
                    CurrentPWD.AddChild(folder);
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.CreateDirectory, folder);
                    CreateDir(folder, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.CreateDirectory, folder);
                    }
                    ThrowException(ex, ExceptionMethod.CreateDirectory, folder);
                }
            }
        }

        /// <summary>
        /// Always throws; empty files cannot be created through this connector.
        /// </summary>
        public override void CreateFile(FSFile file, bool retry = true)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With removeFromParent true, folder.Parent must be non-null. After a reconnect the whole
        /// recursive delete runs again, starting with a fresh listing of what is left.
        /// </summary>
        public void DeleteDir(FSDirectory folder, bool removeFromParent, bool retry = true)
        {
            try
            {
                lock (_lock)
                {
                    InternalDeleteDir(folder);

                    if (removeFromParent)
                    { folder.Parent.RemoveChild(folder); }
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.DeleteDirectory, folder);
                    DeleteDir(folder, removeFromParent, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.DeleteDirectory, folder);
                    }
                    ThrowException(ex, ExceptionMethod.DeleteDirectory, folder);
                }
            }
        }

        /// <summary>
        /// Delegates with removeFromParent true and retry true.
        /// </summary>
        public override void DeleteDir(FSDirectory folder, bool retry = true)
        {
            DeleteDir(folder, true, true);
        }

        /// <summary>
        /// The server delete happens first, and the local tree changes only if that succeeds; with
        /// removeFromParent true, file.Parent must be set.
        /// </summary>
        public void DeleteFile(FSFile file, bool removeFromParent, bool retry = true)
        {
            try
            {
                lock (_lock)
                {
                    InternalDeleteFile(file);

                    if (removeFromParent)
                    { file.Parent.RemoveChild(file); }
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.DeleteFile, file);
                    DeleteFile(file, removeFromParent, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.DeleteFile, file);
                    }
                    ThrowException(ex, ExceptionMethod.DeleteFile, file);
                }
            }
        }

        /// <summary>
        /// Delegates with removeFromParent true and retry true.
        /// </summary>
        public override void DeleteFile(FSFile file, bool retry = true)
        {
            DeleteFile(file, true, true);
        }

        /// <summary>
        /// Keeping the same name is a no-op. The conflict check runs outside the lock and only
        /// against folders listed in CurrentPWD.
        /// </summary>
        public override void RenameDir(FSDirectory folder, string newName, bool retry = true)
        {
            // There is nothing to rename
            if (folder.Name == newName)
            { return; }

            // Check if a folder already exists with this name
            foreach (FSElement child in CurrentPWD.ChildsFolders)
            {
                if (((FSFolder)child).Name == newName)
                {
                    throw new FileAlreadyExistsException("File already exists", Site, folder);
                }
            }

            try
            {
                lock (_lock)
                {
                    // Replaces the last path segment: "/pub/old" renamed to "new" becomes
                    // "/pub/new".
                    string newPath = folder.FullPath.Substring(0, folder.FullPath.LastIndexOf(PathSeparator)) + PathSeparator + newName;
                    _ftpClient.Rename(folder.FullPath, newPath);
                    folder.FullPath = newPath;
                    folder.Name = newName;
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.RenameDirectory, folder);
                    RenameDir(folder, newName, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.RenameDirectory, folder);
                    }
                    ThrowException(ex, ExceptionMethod.RenameDirectory, folder);
                }
            }
        }

        /// <summary>
        /// Keeping the same name is a no-op. Only files already listed in CurrentPWD are checked
        /// for a clash, so a folder with that name passes this test.
        /// </summary>
        public override void RenameFile(FSFile file, string newName, bool retry = true)
        {
            if (file.Name == newName)
            { return; }

            // Check if a file already exists with this name in the current folder
            foreach (FSElement child in CurrentPWD.Childs)
            {
                if (child is FSFile && child.Name == newName)
                {
                    throw new FileAlreadyExistsException("File already exists", Site, file);
                }
            }

            try
            {
                lock (_lock)
                {
                    // FolderPath is joined directly to newName, and Extension is recomputed from
                    // the new name.
                    string newPath = file.FolderPath + newName;
                    _ftpClient.Rename(file.FullPath, newPath);

                    file.FullPath = newPath;
                    file.Name = newName;
                    file.Extension = Utils.GetExtension(file.Name);
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.RenameFile, file);
                    RenameFile(file, newName, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.RenameFile, file);
                    }
                    ThrowException(ex, ExceptionMethod.RenameFile, file);
                }
            }
        }

        /// <summary>
        /// Moves with a single server rename into newFolder under the same name: "/a/x" into "/b"
        /// becomes "/b/x". Only FullPath and Parent are updated, and the Childs collections of both
        /// folders are left as they are.
        /// </summary>
        public override void MoveDir(FSDirectory folder, FSDirectory newFolder, bool delete = true, bool sameDrive = true, bool retry = true)
        {
            string newPath = newFolder.FullPath + PathSeparator + folder.Name;
            if (folder.FullPath == newPath)
            { return; }

            try
            {
                lock (_lock)
                {
                    _ftpClient.Rename(folder.FullPath, newPath);
                    folder.FullPath = newPath;
                    folder.Parent = newFolder;
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.MoveDirectory, folder);
                    MoveDir(folder, newFolder, delete, sameDrive, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.MoveDirectory, folder);
                    }
                    ThrowException(ex, ExceptionMethod.MoveDirectory, folder);
                }
            }
        }

        /// <summary>
        /// An empty or null newFileName keeps the current name. Moving "/a/f.txt" into "/b" with
        /// new name "g.txt" renames it to "/b/g.txt", and a target path equal to the source path
        /// returns at once.
        /// </summary>
        public override void MoveFile(FSFile file, FSDirectory newFolder, bool delete = true, string newFileName = null, bool retry = true)
        {
            string newFileNameForOperation = string.IsNullOrEmpty(newFileName) ? file.Name : newFileName;
            string newPath = newFolder.FullPath + PathSeparator + newFileNameForOperation;
            if (file.FullPath == newPath) { return; }

            try
            {
                lock (_lock)
                {
                    // Rename is used to move file
                    _ftpClient.Rename(file.FullPath, newPath);
                    file.FullPath = newPath;
                    file.Parent = newFolder;
                }
            }
            catch (Exception ex)
            {
                if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                {
                    // Connection failed, automatically retry connection
                    Reconnect(ExceptionMethod.MoveFile, file);
                    MoveFile(file, newFolder, delete, newFileName, false);
                }
                else
                {
                    if (ex is FtpCommandException)
                    {
                        HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.MoveFile, file);
                    }
                    ThrowException(ex, ExceptionMethod.MoveFile, file);
                }
            }
        }

        /// <summary>
        /// On Windows-type servers the call does nothing and reports no error. ServerType is read
        /// outside the lock.
        /// </summary>
        public override void SetPermissions(FSElement element, string mode, bool retry = true)
        {
            if (ServerType != FtpServerType.WindowsNT)
            {
                try
                {
                    lock (_lock)
                    {
                        InternalSetPermissions(element, mode);
                    }
                }
                catch (Exception ex)
                {
                    if (retry && (!(ex is FtpException) || ((ex is FtpCommandException) && (((FtpCommandException)ex).CompletionCode != null && ((FtpCommandException)ex).CompletionCode[0] == '4' && ((FtpCommandException)ex).CompletionCode[1] == '2'))))
                    {
                        // Connection failed, automatically retry connection
                        Reconnect(ExceptionMethod.SetPermissions, element);
                        SetPermissions(element, mode, false);
                    }
                    else
                    {
                        if (ex is FtpCommandException)
                        {
                            HandleFtpCommandException((FtpCommandException)ex, ExceptionMethod.SetPermissions, element);
                        }
                        ThrowException(ex, ExceptionMethod.SetPermissions, element);
                    }
                }
            }
        }

        /// <summary>
        /// Always throws; raw commands are not offered by this connector.
        /// </summary>
        public override void ExecuteCommand(string command)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Public functions totally specific to FTP

        /// <summary>
        /// Transform original message in beeter message for transcript
        /// </summary>
        /// <param name="originalMessage">Original message passed to the LogMessage event</param>
        /// <returns></returns>
        public string TranscriptMessage(string originalMessage)
        {
            // The library prefixes lines with two characters, which are stripped; lines starting
            // with ">" are treated as server replies, everything else is labelled as a command.
            // Each line goes through the transcript listener, which dates it and tells the log view.
            string message = originalMessage.StartsWith(">") ? originalMessage.Substring(2) : "Command: " + originalMessage.Substring(2);
            // Returns the labelled text as well as writing it, so the caller receives what the
            // transcript shows.
            Transcript.WriteLine(message);
            return message;
        }

        /// <summary>
        /// Only FtpCommandException is intercepted, and it is passed on through Utils.Rethrow;
        /// other errors propagate unchanged and nothing is retried.
        /// </summary>
        public override bool DirectoryExists(FSDirectory folder)
        {
            try
            {
                lock (_lock)
                {
                    return _ftpClient.DirectoryExists(folder.FullPath);
                }
            }
            catch (FtpCommandException exception)
            {
                Utils.Rethrow(exception);
                // The compiler requires a value on this path.
                return true; // Never reached
            }
        }

        /// <summary>
        /// Returns null for non-links, for a lookup that fails, and for targets that are neither
        /// files nor directories. The target's name is the last segment of LinkPath, and its Parent
        /// is the link's parent, not the parent the target has on the server.
        /// </summary>
        public override FSElement GetLinkTarget(FSElement element)
        {
            FSElement target = null;

            if (element.IsSymLink)
            {
                FtpListItem listItem = null;
                try
                {
                    // Runs without _lock, unlike the listing operations.
                    listItem = _ftpClient.GetObjectInfo(element.LinkPath);
                }
                catch (Exception)
                {
                    listItem = null;
                }
                if (listItem != null)
                {
                    if (listItem.Type == FtpObjectType.Directory)
                    {
                        target = new FSFolder(element.LinkPath.Substring(element.LinkPath.LastIndexOf(PathSeparator) + 1), element.LinkPath);
                    }
                    else if (listItem.Type == FtpObjectType.File)
                    {
                        target = new FSFile(element.LinkPath.Substring(element.LinkPath.LastIndexOf(PathSeparator) + 1), element.LinkPath);
                    }
                    if (target != null)
                    {
                        target.ModificationDate = listItem.Modify;
                        target.CreationDate = listItem.Modify;
                        target.Parent = element.Parent;
                        target.Size = listItem.Size;
                        target.Right = new FSRight(listItem.Mode);
                        target.Owner = listItem.Owner;
                        target.Group = listItem.Group;
                    }
                }
            }

            return target;
        }

        #endregion

        #region Internal functions
        /// <summary>
        /// Reuses the same client object, so its settings, handlers and log hook survive; the
        /// operations retried after it pass full paths. A failure is reported under the method and
        /// element of the operation that asked for the reconnect.
        /// </summary>
        private void Reconnect(ExceptionMethod method, FSElement element)
        {
            try
            {
                _ftpClient.Disconnect();
                _ftpClient.Connect();
            }
            catch (Exception ex)
            {
                if (ex is FtpCommandException)
                {
                    HandleFtpCommandException((FtpCommandException)ex, method, element);
                }
                ThrowException(ex, method, element);
            }
        }

        /// <summary>
        /// The timer is stopped before disposal and then nulled, so later calls find nothing and do
        /// nothing.
        /// </summary>
        private void CleanKeepAliveTimer()
        {
            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _keepAliveTimer.Dispose();
                _keepAliveTimer = null;
            }
        }

        /// <summary>
        /// Any previous timer is removed first. A timer built with only a callback does not fire
        /// until Change gives it a 15 second delay and period.
        /// </summary>
        private void StartSendingKeepAlive()
        {
            CleanKeepAliveTimer();
            Task.Factory.StartNew(() =>
            {
                _keepAliveTimer = new Timer(state => { SendKeepAlive(); });
                _keepAliveTimer.Change(TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
            });
        }

        /// <summary>
        /// NOOP takes _lock, so it waits behind a running command rather than mixing with its
        /// reply. Every error is swallowed so the timer keeps ticking.
        /// </summary>
        private void SendKeepAlive()
        {
            try
            {
                if (this.IsConnected == true)
                {
                    lock (_lock)
                    {
                        _ftpClient.NoOp();
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Runs only while RootPwd is null, so the first login directory stays the root across
        /// later connects. It may be a home directory rather than "/", and CurrentPWD starts there
        /// too.
        /// </summary>
        private void SetRootDirectory()
        {
            lock (_lock)
            {
                if (RootPwd == null)
                {
                    var directoryInformation = _ftpClient.CurrentDirectory;
                    var folder = new FSFolder(directoryInformation.Name, directoryInformation.FullName);
                    if (directoryInformation.FullName != "/")
                    {
                        var folderInformation = _ftpClient.GetObjectInfo(directoryInformation.FullName);
                        folder.ModificationDate = folderInformation.Modify;
                        folder.CreationDate = folderInformation.Modify;
                        folder.Parent = null;
                        folder.Size = folderInformation.Size;
                        folder.Right = new FSRight(folderInformation.Mode);
                        folder.Owner = folderInformation.Owner;
                        folder.Group = folderInformation.Group;
                    }
                    RootPwd = folder;
                    CurrentPWD = RootPwd;
                }
            }
        }
        #endregion

        #region FtpClient events
        /// <summary>
        /// Handles the SecurityNotAvailable event of the FtpClient object.
        /// </summary>
        /// <param name="e">Information about the <see cref="FtpSecurityNotAvailable"/> event.</param>
        private void FtpClient_SecurityNotAvailable(FtpSecurityNotAvailable e)
        {
            // Cancel is set on every notice that security is unavailable, so the library is asked
            // not to continue without it.
            e.Cancel = true;
        }

        /// <summary>
        /// Evento SslValidation
        /// </summary>
        /// <param name="c">Control connection stream</param>
        /// <param name="e">Information about the SSL Certificate</param>
        private void FtpClient_InvalidCertificate(FtpChannel c, InvalidCertificateInfo e)
        {
            // Once the user has decided, the same decision is applied to the same certificate
            // without raising the event again; a different certificate is asked about anew.
            if (HasValidateCertificate.HasValue && e.SslCertificate.GetCertHashString() == _decidedCertificate)
            {
                e.Ignore = HasValidateCertificate.Value;
                return;
            }

            // Child certificate was already added...
            if (Configuration != null && Configuration.HostFingerPrint == e.SslCertificate.GetCertHashString())
            {
                // A pinned fingerprint from the configuration is accepted without asking, and this
                // match is not cached in _decidedCertificate.
                e.Ignore = true;
            }
            else
            {
                // With no subscriber, Ignore keeps the value the library gave it and nothing is
                // cached.
                if (SslCertificateReceived != null)
                {
                    var data = new SslCertificateReceivedEventArgs();
                    data.Certificate = e.SslCertificate;
                    data.Site = Site;

                    SslCertificateReceived(this, data);

                    // Blocks the connecting thread, polling every 200 ms with no timeout, until a
                    // subscriber sets Handled, possibly from another thread.
                    while (!data.Handled)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                    // The answer is cached with the certificate, so later prompts for it on this
                    // connector and on duplicates reuse it without asking again.
                    _decidedCertificate = e.SslCertificate.GetCertHashString();
                    HasValidateCertificate = data.CanTrust;
                    e.Ignore = data.CanTrust;
                }
            }
        }

        /// <summary>
        /// Host not found, address not available, refused, timed out, no data, reset and aborted
        /// all count as an unreachable host. Every other socket error goes to ThrowException
        /// without an element.
        /// </summary>
        private void HandleSocketException(System.Net.Sockets.SocketException ex, ExceptionMethod method)
        {
            if (ex.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound ||
                 ex.SocketErrorCode == System.Net.Sockets.SocketError.AddressNotAvailable ||
                 ex.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused ||
                 ex.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut ||
                 ex.SocketErrorCode == System.Net.Sockets.SocketError.NoData ||
                 ex.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset ||
                 ex.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionAborted)
            {
                // Host unreachable
                throw new UnreachableHostException("Host cannot be found", Site, ex);
            }
            else
            {
                ThrowException(ex, method);
            }
        }

        private void HandleFtpCommandException(FtpCommandException ex, ExceptionMethod method, FSElement element)
        {
            // FTP replies with 3 as the middle digit concern login and accounts, so 530 becomes
            // AuthenticationException and 550 goes on to ThrowException.
            if (ex.CompletionCode != null && ex.CompletionCode[1] == '3') // Authentication problem
            {
                throw new AuthenticationException(ex.Message, Site, ex);
            }
            else
            {
                ThrowException(ex, method, element);
            }
        }

        #endregion

        #region Transfer
        /// <summary>
        /// PrepareSend pairs with TransferType.Download and PrepareReceive with Upload; both pass
        /// this connector to the FtpTransfer.
        /// </summary>
        public override Transfer PrepareSend(FSElement element)
        {
            //Download current item
            var transfer = new FtpTransfer(this, element, TransferType.Download);
            return transfer;
        }

        public override Transfer PrepareReceive(FSElement element)
        {
            //Upload current item
            var transfer = new FtpTransfer(this, element, TransferType.Upload);
            return transfer;
        }

        /// <summary>
        /// Both end methods only close the transfer; any pooled connection is released elsewhere.
        /// </summary>
        public override void EndSend(Transfer transfer)
        {
            transfer.Close();
        }

        public override void EndReceive(Transfer transfer)
        {
            transfer.Close();
        }
        #endregion

        #region MultiThread support

        /// <summary>
        /// Each call first adds one new pooled connection while there are fewer than four, even if
        /// idle ones exist, so the first four calls grow the pool. It then waits for the first idle
        /// connection and marks it in use under the lock. If a new connection is refused while
        /// others exist, the failure is dropped and the caller waits for one of them.
        /// </summary>
        public override PooledConnection GetPooledConnection()
        {
            lock (_lock)
            {
                if (_pooledConnections == null)
                {
                    _pooledConnections = new List<PooledFtpConnection>();
                }

                // Example: with three connections, a fourth is created; with four, none is, and
                // the call waits for a release.
                if (_pooledConnections.Count < 4)
                {
                    PooledFtpConnection newPooledConnection = null;
                    try
                    {
                        newPooledConnection = new PooledFtpConnection(this);
                        _pooledConnections.Add(newPooledConnection);
                    }
                    catch (FtpCommandException)
                    {
                        // With no other connection to wait for, the refusal goes to the caller.
                        if (_pooledConnections.Count == 0)
                        {
                            throw;
                        }
                    }
                }
            }

            PooledFtpConnection pooledConnection = null;

            // This polls every 100 ms until an idle connection exists, and never times out.
            while (pooledConnection == null)
            {
                lock (_lock)
                {
                    pooledConnection = _pooledConnections.FirstOrDefault(c => c.IsInUse == false);
                    if (pooledConnection != null)
                    {
                        pooledConnection.IsInUse = true;
                    }
                }

                if (pooledConnection == null)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            return pooledConnection;
        }

        /// <summary>
        /// Looks up the connection by Id; an unknown Id is ignored.
        /// </summary>
        public override void ReleasePooledConnection(PooledConnection connection)
        {
            PooledFtpConnection pooledConnection = null;
            lock (_lock)
            {
                pooledConnection = _pooledConnections.FirstOrDefault(c => c.Id == connection.Id);
                if (pooledConnection != null)
                {
                    pooledConnection.IsInUse = false;
                }
            }
        }

        /// <summary>
        /// Disconnects up to connectionsToReleaseCount idle connections and removes them from the
        /// shared list. Example: asking for 1 with three idle connections drops the first of them;
        /// with none idle, nothing happens.
        /// </summary>
        public override void DisconnectPooledConnection(int connectionsToReleaseCount = 1)
        {
            IEnumerable<PooledFtpConnection> ftpConnections = null;

            lock (_lock)
            {
                // The filtered list is copied under this lock; entries taken into use since then
                // are dropped again below before disconnecting.
                ftpConnections = _pooledConnections.Where(c => c.IsInUse == false).ToList();
            }

            if (ftpConnections == null || ftpConnections.Count() == 0) { return; }
            var pooledConnections = ftpConnections.Take(connectionsToReleaseCount).ToList();

            lock (_lock)
            {
                // Entries taken by GetPooledConnection between the two locks are skipped here, so
                // a connection in use is never disconnected.
                pooledConnections.RemoveAll(c => c.IsInUse);
                pooledConnections.ForEach(conn =>
                {
                    conn.Client.Disconnect();
                });

                // Walks backwards so RemoveAt does not shift indexes that are still to be checked.
                for (int i = _pooledConnections.Count - 1; i >= 0; i--)
                {
                    if (pooledConnections.Contains(_pooledConnections[i]))
                    {
                        _pooledConnections.RemoveAt(i);
                    }
                }
            }
        }
        #endregion
    }
}
