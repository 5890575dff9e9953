#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using FTP.Data.Connectors;
using FTP.Managers;
using System.Threading;
using System.IO;
using Renci.SshNet.Messages;
using FTP.Data.Connectors.Exceptions;
using FTP.Data.Connectors.Events;
using System.Reflection;
using System.Net.Sockets;
using System.Threading.Tasks;

#endregion

namespace FTP.Data
{
	public class SshConnector : Connector
	{

		#region Private Member Variables

		private const string AnonymousLogin = "anonymous";
		private const string AnonymousPassword = "anonymous";
		private SftpClient _sftpClient;
		private string _fingerprint;
		private int _keyLength;
		private Timer _keepAliveTimer;
		private List<PooledSftpConnection> _pooledConnections;
		private object _lock = new object();

		#endregion

		#region Events

		public event EventHandler<HostKeyReceivedEventArgs> HostKeyReceived;

		#endregion
  
		#region Connector Methods

		public override bool IsConnected
		{
			get { return _sftpClient != null && _sftpClient.IsConnected; }
		}

		/// <summary>
		/// Gets the ssh client instance.
		/// </summary>
		/// <value>The ssh client.</value>
		public SftpClient SftpClient
		{
			get { return _sftpClient; }
		}

		public override bool KeepAlive
		{
			get
			{
				return base.KeepAlive;
			}
			set
			{
				base.KeepAlive = value;
				if (KeepAlive)
				{
					StartSendingKeepAlive();
				}
				else
				{
					CleanKeepAliveTimer();
				}
			}
		}

		/// <summary>
		/// Retrieves the folder/file content from the server.
		/// </summary>
		/// <param name="element">The element to list.</param>
		/// <param name="recurse">Indicate if the content must be recurse.</param>
		private void InternalRetrieveChilds(FSElement element, bool recurse)
		{
			if (element is FSDirectory)
			{
				FSDirectory directory = element as FSDirectory;
				foreach (SftpFile file in _sftpClient.ListDirectory(directory.FullPath, null))
				{
					// The "." and ".." entries are skipped so that recursion does not loop back on
					// itself.
					if (file.Name != "." && file.Name != "..")
					{
						FSElement child = null;
						if (file.IsDirectory)
						{
							child = new FSFolder(file.Name, file.FullName);
						}
						else if (file.IsSymbolicLink)
						{
							child = new FSFolder(file.Name, file.FullName);
							child.LinkPath = file.FullName;
						}
						else
						{
							child = new FSFile(file.Name, file.FullName);
							child.Extension = Utils.GetExtension(file.Name);
							child.Size = file.Length;
						}
						// Following the Unix convention, dot-prefixed names are marked hidden.
						if (file.Name.StartsWith("."))
						{
							child.Hidden = true;
						}

						child.ModificationDate = file.LastWriteTime;
						child.Right = new FSRight(file.OwnerCanRead, file.OwnerCanWrite, file.OwnerCanExecute,
													  file.GroupCanRead, file.GroupCanWrite, file.GroupCanExecute,
													  file.OthersCanRead, file.OthersCanWrite, file.OthersCanExecute);
						child.Parent = directory;
						child.Owner = file.UserId.ToString();
						child.Group = file.GroupId.ToString();

						directory.AddChild(child);

						string type = GetType(file);
						Transcript.WriteLine(string.Format("{0,-10} {1,10} {2,5} {3,10} {4,20} {5}",
							type + child.Right.ToUnixString(), file.UserId, file.GroupId, file.Length, file.LastWriteTime, file.Name));

						if (recurse && child is FSFolder && !file.IsSymbolicLink)
						{
							InternalRetrieveChilds(child, true);
						}
					}
				}
			}
		}

		private void InternalDeleteDir(FSDirectory folder)
		{
			// A link is removed itself, so the folder it points to keeps its content. Its entry in
			// the parent's listing is removed, as a removal by path would follow the link.
			if (folder.IsSymLink)
			{
				_sftpClient.ListDirectory(folder.Parent.FullPath, null).Single(file => file.Name == folder.Name).Delete();
				return;
			}
			// Children are listed freshly from the server, and each subfolder is emptied before
			// rmdir because SFTP removes only empty directories.
			InternalRetrieveChilds(folder, false);
			if (folder.Childs.Count > 0)
			{
				foreach (FSElement child in folder.Childs)
				{
					if (child is FSFile)
					{
						InternalDeleteFile(child as FSFile);
					}
					else
					{
						InternalDeleteDir(child as FSFolder);
					}
				}
				// Clearing happens after the loop, since removing entries while foreach runs over
				// Childs would invalidate the enumeration.
				folder.Childs.Clear();
			}
			_sftpClient.DeleteDirectory(folder.FullPath);
		}

		private void InternalDeleteFile(FSFile file)
		{
			_sftpClient.DeleteFile(file.FullPath);
		}

		/// <summary>
		/// Connects to the server.
		/// </summary>
		/// <param name="site">The site to connect.</param>
		public override void Connect(Site site)
		{
			// This loads the SSH.NET assembly from the application folder only to print its name
			// and version in the transcript.
			var t = Assembly.LoadFrom(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Renci.SshNet.dll");
			var shhinfo = t.GetName();
			Transcript.WriteLine("Ssh (" + shhinfo.Name + " " + shhinfo.Version.ToString() + " (34839))");
			Transcript.WriteLine(string.Empty);
			// Any exception below is translated into a connector exception type. SocketException
			// and others go through handlers that throw, so the return statements only exit if
			// those handlers do not throw.
			ConnectionAvailable();
			try
			{
				Site = site;
				_sftpClient = PrepareConnection();

				Transcript.WriteLine(string.Format("Connecting to {0} port {1}", Site.Url, Site.Port));
				_sftpClient.HostKeyReceived += new EventHandler<HostKeyEventArgs>(SftpClient_HostKeyReceived);
				_sftpClient.Connect();
				if (KeepAlive)
				{
					StartSendingKeepAlive();
				}

				OnConnected(new ConnectedToHostEventArgs(Site));
				Transcript.WriteLine("Connected to " + Site.Url);
				Transcript.WriteLine("Host key algorithm " + _sftpClient.ConnectionInfo.CurrentHostKeyAlgorithm + ", size " + _keyLength + " bits");
				Transcript.WriteLine("Fingerprint: " + _fingerprint);
				Transcript.WriteLine("Key exchange algorithm: " + _sftpClient.ConnectionInfo.CurrentKeyExchangeAlgorithm);
				Transcript.WriteLine("Session encryption: " + _sftpClient.ConnectionInfo.CurrentServerEncryption);
				Transcript.WriteLine("MAC: " + _sftpClient.ConnectionInfo.CurrentServerHmacAlgorithm);
				Transcript.WriteLine("Compression: " + _sftpClient.ConnectionInfo.CurrentServerCompressionAlgorithm);
				// The root is taken from the server's initial working directory, but only once,
				// while RootPwd is null.
				SetRootDirectory();
				if (string.IsNullOrEmpty(Site.RootDir))
				{
					SetWorkingDirectory(RootPwd, true, true);
				}
				else
				{
					SetWorkingDirectory(Site.RootDir, true);
				}
			}
			catch (Exception ex)
			{
				if (ex is ArgumentException)
				{
					string param = (ex as ArgumentException).ParamName;
					if (string.IsNullOrEmpty(param))
					{
						param = ex.Message;
					}
					throw new WrongParameterException("Invalid parameter", Site, param, ex);
				}
				else if (ex is SshAuthenticationException)
				{
					throw new Connectors.Exceptions.AuthenticationException("Cannot authenticate user", Site, ex);
				}
				else if (ex is SshOperationTimeoutException)
				{
					throw new UnreachableHostException("Cannot connect to host", Site, ex);
				}
				else if (ex is InvalidOperationException && (ex as InvalidOperationException).Message != null
					&& (ex as InvalidOperationException).Message == "Server string is null or empty.")
				{
					throw new UnreachableHostException("Cannot connect to host", Site, ex);
				}
				else if (ex is SocketException)
				{
					HandleSocketException(ex as SocketException, ExceptionMethod.Connect, null);
					return;
				}
				else
				{
					ThrowException(ex, ExceptionMethod.Connect, null);
					return;
				}
			}
		}

		public SftpClient PrepareConnection()
		{
			var host = string.Empty;

			// Check require parameters.
			if (string.IsNullOrEmpty(Site.Url))
			{
				throw new WrongParameterException("The host parameter can be null or empty.", Site, "host");
			}

			host = Site.Url.Trim();
			// This maps the literal "localhost" to the IPv4 loopback address. Other names are
			// passed through unchanged.
			if (host == "localhost")
			{
				host = "127.0.0.1";
			}

			// Valid ports are 1 through 65535, since zero is rejected here despite what the
			// message says.
			if (Site.Port <= 0 || Site.Port > 65535)
			{
				throw new WrongParameterException("The port parameter must have a value between 0 and 65535.", Site, "port");
			}

			// Set login and password
			var login = Site.Login;
			if (string.IsNullOrEmpty(Site.Login))
			{
				login = AnonymousLogin;
			}
			var pass = Site.Password;
			if (string.IsNullOrEmpty(Site.Password))
			{
				pass = AnonymousPassword;
			}

			PasswordAuthenticationMethod auth = null;
			PrivateKeyAuthenticationMethod authKey = null;
			KeyboardInteractiveAuthenticationMethod authKeyboard = null;

			// Anonymous credentials use the password method only. Named users get
			// keyboard-interactive, then password, then the key file if one is given. The order of
			// the list below sets the order in which SSH.NET offers them.
			if (login.Equals(AnonymousLogin) && pass.Equals(AnonymousPassword))
			{
				auth = new PasswordAuthenticationMethod(login, Encoding.UTF8.GetBytes(pass));
			}
			else
			{
				if (!string.IsNullOrEmpty(Site.KeyPath))
				{
					PrivateKeyFile pkFile = null;
					if (string.IsNullOrEmpty(Site.Passphrase))
					{
						pkFile = new PrivateKeyFile(Site.KeyPath);
					}
					else
					{
						try
						{
							pkFile = new PrivateKeyFile(Site.KeyPath, Site.Passphrase);
						}
						catch (Exception ex)
						{
							// A wrong passphrase is reported as an authentication failure, so
							// Connect maps it to AuthenticationException.
							throw new Renci.SshNet.Common.SshAuthenticationException("Cannot authenticate user", ex);
						}
					}

					if (pkFile != null)
					{
						authKey = new PrivateKeyAuthenticationMethod(login, pkFile);
					}
				}

				authKeyboard = new KeyboardInteractiveAuthenticationMethod(login);
				authKeyboard.AuthenticationPrompt += (s, e) =>
				{
					foreach (var prompt in e.Prompts)
					{
						// The prompt text is matched case-sensitively. A prompt that contains
						// neither word gets no response.
						if (prompt.Request.Contains("Username"))
						{
							prompt.Response = login;
						}
						if (prompt.Request.Contains("Password"))
						{
							prompt.Response = pass;
						}
					}
				};
				auth = new PasswordAuthenticationMethod(login, Encoding.UTF8.GetBytes(pass));
			}

			var authMethods = new List<AuthenticationMethod>();
			if (authKeyboard != null)
			{
				authMethods.Add(authKeyboard);
			}
			if (auth != null)
			{
				authMethods.Add(auth);
			}
			if (authKey != null)
			{
				authMethods.Add(authKey);
			}

			ConnectionInfo connectionInfo = null;
			// Set Proxy information
			if (Configuration != null)
			{
				ProxyTypes proxyType = ProxyTypes.None;
				// SOCKS4a is sent as plain SOCKS4. Any other proxy type leaves None, so the proxy
				// host settings are ignored.
				if (Configuration.ProxyType == ProxyType.Socks4 || Configuration.ProxyType == ProxyType.Socks4a)
				{
					proxyType = ProxyTypes.Socks4;
				}
				if (Configuration.ProxyType == ProxyType.Socks5)
				{
					proxyType = ProxyTypes.Socks5;
				}

				connectionInfo = new ConnectionInfo(host, Site.Port, login, proxyType,
					Configuration.ProxyHost, Configuration.ProxyPort, Configuration.ProxyUsername, Configuration.ProxyPassword, authMethods.ToArray());
			}
			else
			{
				connectionInfo = new ConnectionInfo(host, Site.Port, login, authMethods.ToArray());
			}
			return new SftpClient(connectionInfo);
		}

		public SshConnector Duplicate()
		{
			var newInstance = new SshConnector() { Site = Site, _sftpClient = PrepareConnection() };
			var expectedFingerprint = _fingerprint;
			newInstance._sftpClient.HostKeyReceived += (sender, e) =>
			{
				// The duplicate trusts only the exact fingerprint the main connection accepted. An
				// empty stored fingerprint rejects every key, so this must run after the main
				// Connect has set _fingerprint.
				e.CanTrust = !string.IsNullOrEmpty(expectedFingerprint) && FormatFingerPrint(e.FingerPrint) == expectedFingerprint;
			};
			newInstance._sftpClient.Connect();
			// The duplicate shares the pool list by reference with this connector, so it is
			// guarded by this instance's lock only through the owning connector's own methods.
			newInstance._pooledConnections = this._pooledConnections;
			return newInstance;
		}

		public override void Disconnect()
		{
			// An already closed client returns early, so no Disconnected event fires and the
			// keep-alive timer is left as it is.
			if (!IsConnected || _sftpClient == null)
			{
				return;
			}

			try
			{
				_sftpClient.Disconnect();
			}
			catch (Exception)
			{
			}
			finally
			{
				CleanKeepAliveTimer();
				OnDisconnected(new DisconnectFromHostEventArgs(Site));
				Transcript.WriteLine(string.Format("Disconnected from server {0}", Site.Url));
			}
		}

		/// <summary>
		/// Retrieves the folder/file content from the server.
		/// </summary>
		/// <param name="element">The element to list.</param>
		/// <param name="recurse">Indicate if the content must be recurse.</param>
		/// <param name="retry">
		/// Indicate if the content must be retrieve anyway if the client is not connected.
		/// If set to true the client will try to reconnect and retrieve the content.
		/// </param>
		public override void RetrieveChilds(FSElement element, bool recurse, bool retry = true)
		{
			try
			{
				InternalRetrieveChilds(element, recurse);
			}
			catch (Exception ex)
			{
				// The retry is keyed on the exact SSH.NET message text. It reconnects once and
				// then calls again with retry false, so the recursion is at most one level deep.
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.List, element);
					RetrieveChilds(element, recurse, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.List, element);
				}
			}
		}

		/// <summary>
		/// Retrieves the specified parent folder to the specified element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="list">Indicate if the parent folder must be listed.</param>
		/// <returns>Return the parent folder.</returns>
		public override FSDirectory RetrieveParent(FSElement element, bool list = true)
		{
			FSDirectory parent = null;

			// if the path is the root the don't have to retrieve the parent folder.
			if (element.FullPath == PathSeparator)
			{
				return null;
			}

			// create an new folder with the info of the parent
			try
			{
				// This takes the text before the last separator. "/a/b" gives "/a", and "/a" gives
				// an empty string, which becomes the root. A path with no separator makes
				// LastIndexOf return -1, so Substring throws and null is returned.
				string fullPath = element.FullPath.Substring(0, element.FullPath.LastIndexOf(PathSeparator));
				if (String.IsNullOrEmpty(fullPath))
				{
					fullPath = PathSeparator;
				}
				parent = new FSFolder(fullPath.Substring(fullPath.LastIndexOf(PathSeparator) + 1), fullPath);
			}
			catch (ArgumentOutOfRangeException)
			{
				return null;
			}

			// if we have to list content get it.
			if (list)
			{
				try
				{
					InternalRetrieveChilds(parent, false);
				}
				catch (Exception)
				{
					if (parent.Childs != null)
					{
						parent.Childs.Clear();
					}
				}
			}
			return parent;
		}

		/// <summary>
		/// Lists the content of the current path.
		/// </summary>
		public override void List()
		{
			Transcript.WriteLine(string.Format("Command: ls \"{0}\"", CurrentPWD.FullPath));
			CurrentPWD.Childs.Clear();

			RetrieveChilds(CurrentPWD, false);
		}

		/// <summary>
		/// Changes the current path.
		/// </summary>
		/// <param name="newDirectory">The new directory path.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		protected override void SetWorkingDirectory(String newDirectory, bool retry = true)
		{
			FSFolder newPWD = null;
			try
			{
				_sftpClient.ChangeDirectory(newDirectory);

				SftpFileAttributes attrs = _sftpClient.GetAttributes(newDirectory);

				newPWD = new FSFolder(Utils.GetFileName(newDirectory), newDirectory);
				if (newPWD.FullPath != "/")
				{
					newPWD.ModificationDate = attrs.LastWriteTime;
					FSRight right = new FSRight(attrs.OwnerCanRead, attrs.OwnerCanWrite, attrs.OwnerCanExecute,
												attrs.GroupCanRead, attrs.GroupCanWrite, attrs.GroupCanExecute,
												attrs.OthersCanRead, attrs.OthersCanWrite, attrs.OthersCanExecute);
					newPWD.Right = right;

					newPWD.Parent = null;
					newPWD.Size = attrs.Size;
					newPWD.Owner = attrs.UserId.ToString();
					newPWD.Group = attrs.GroupId.ToString();
				}
				CurrentPWD = newPWD;
				CurrentPWD.Childs.Clear();
			}
			catch (Exception ex)
			{
				// After a reconnect it retries once. A path that is not found falls back to the
				// root directory, and that fallback itself can retry.
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.List, newPWD);
					SetWorkingDirectory(newDirectory, false);
				}
				else if (ex is SftpPathNotFoundException)
				{
					// If RootPwd itself is missing, this resolves to the FSDirectory overload,
					// which throws rather than looping.
					SetWorkingDirectory(RootPwd, true);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.List, newPWD);
				}
			}
			// This lists even when the catch branch has already listed through the recursive call,
			// so the directory can be listed twice.
			lock (_lock)
			{
				List();
			}
		}

		/// <summary>
		/// Changes the current path.
		/// Used for refresh a lot more faster the content.
		/// </summary>
		/// <param name="folder">the new folder</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		/// <param name="reListContent">Indicate if we have to relist the new folder, if false no content will be retrieve.</param>
		public override void SetWorkingDirectory(FSDirectory folder, bool retry = true, bool reListContent = true)
		{
			try
			{
				lock (_lock)
				{
					Transcript.WriteLine(string.Format("Command: cd \"{0}\"", folder.FullPath));
					_sftpClient.ChangeDirectory(folder.FullPath);
					CurrentPWD = folder;
				}

			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.List, folder);
					SetWorkingDirectory(folder, false, true);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.List, folder);
				}
			}
			if (reListContent)
			{
				lock (_lock)
				{
					CurrentPWD.Childs.Clear();
					List();
				}
			}
		}
		/// <summary>
		/// Gets the current path.
		/// </summary>
		/// <returns></returns>
		public override FSDirectory GetWorkingDirectory()
		{
			return CurrentPWD;
		}

		/// <summary>
		/// Gets the root path.
		/// </summary>
		/// <returns></returns>
		public override FSDirectory GetRootDirectory()
		{
			return RootPwd;
		}

		/// <summary>
		/// Creates a new folder.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void CreateDir(FSDirectory folder, bool retry = true)
		{
			// Duplicates are checked only against the cached listing of CurrentPWD, not the
			// server, so a stale cache can let a clash through.
			foreach (FSElement child in CurrentPWD.ChildsFolders)
			{
				if (((FSFolder)child).Name == folder.Name)
				{
					throw new FileAlreadyExistsException("File already exists", Site, folder);
				}
			}

			try
			{
				lock (_lock)
				{
					Transcript.WriteLine(string.Format("Command: mkdir \"{0}\"", folder.FullPath));
					_sftpClient.CreateDirectory(folder.FullPath);

					folder.CreationDate = DateTime.Now;
					folder.ModificationDate = DateTime.Now;
					folder.Parent = CurrentPWD;
					folder.Right = new FSRight("0755");

					CurrentPWD.AddChild(folder);
				}
			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.CreateDirectory, folder);
					CreateDir(folder, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.CreateDirectory, folder);
				}
			}
		}

		/// <summary>
		/// Creates a new file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void CreateFile(FSFile file, bool retry = true)
		{
			foreach (FSElement child in CurrentPWD.Childs)
			{
				if (child is FSFile && child.Name == file.Name)
				{
					throw new FileAlreadyExistsException("File already exists", Site, file);
				}
			}
			try
			{
				lock (_lock)
				{
					_sftpClient.Create(file.FullPath).Close();
					// The literal 0644 is decimal in C#, so the mode value sent is 644, not octal
					// 0644.
					_sftpClient.ChangePermissions(file.FullPath, 0644);

					file.CreationDate = DateTime.Now;
					file.ModificationDate = DateTime.Now;
					file.Parent = CurrentPWD;
					file.Right = new FSRight("0644");

					CurrentPWD.AddChild(file);
				}
			}
			catch (Exception ex)
			{

				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.CreateFile, file);
					CreateFile(file, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.CreateFile, file);
				}
			}
		}

		public void DeleteDir(FSDirectory folder, bool removeFromParent, bool retry = true)
		{
			try
			{
				Transcript.WriteLine(string.Format("Command: rmdir \"{0}\"", folder.FullPath));
				InternalDeleteDir(folder);

				if (removeFromParent)
				{
					folder.Parent.RemoveChild(folder);
				}
			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.DeleteDirectory, folder);
					DeleteDir(folder, removeFromParent, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.DeleteDirectory, folder);
				}
			}
		}

		/// <summary>
		/// Deletes the folder.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void DeleteDir(FSDirectory folder, bool retry = true)
		{
			DeleteDir(folder, true, retry);
		}

		public void DeleteFile(FSFile file, bool removeChild, bool retry = true)
		{
			try
			{
				Transcript.WriteLine(string.Format("Command: rm \"{0}\"", file.FullPath));
				InternalDeleteFile(file);

				if (removeChild)
				{
					file.Parent.RemoveChild(file);
				}
			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.DeleteFile, file);
					DeleteFile(file, removeChild, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.DeleteFile, file);
				}
			}
		}

		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void DeleteFile(FSFile file, bool retry = true)
		{
			DeleteFile(file, true, retry);
		}

		/// <summary>
		/// Renames the specified folder.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="newName">The new name.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void RenameDir(FSDirectory folder, string newName, bool retry = true)
		{
			if (folder.Name == newName)
			{
				// if the folder don't have to be renamed we just return
				return;
			}

			foreach (FSElement child in CurrentPWD.ChildsFolders)
			{
				if (((FSFolder)child).Name == newName)
				{
					throw new FileAlreadyExistsException("File already exists", Site, folder);
				}
			}

			try
			{
				// This keeps everything up to and including the last separator, so "/a/b" renamed
				// to "c" gives "/a/c".
				var fullPath = folder.FullPath.Substring(0, folder.FullPath.LastIndexOf(PathSeparator) + 1) + newName;
				Transcript.WriteLine(string.Format("Command: mv \"{0}\" \"{1}\"", folder.FullPath, fullPath));
				_sftpClient.RenameFile(folder.FullPath, fullPath);
				folder.Name = newName;
				folder.FullPath = fullPath;
			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.RenameDirectory, folder);
					RenameDir(folder, newName, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.RenameDirectory, folder);
				}
			}
		}

		/// <summary>
		/// Renames the specified file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="newName">The new name.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void RenameFile(FSFile file, string newName, bool retry = true)
		{
			if (file.Name == newName)
			{
				// if the file don't have to be renamed we just return
				return;
			}

			foreach (FSElement child in CurrentPWD.Childs)
			{
				if (child is FSFile && child.Name == newName)
				{
					throw new FileAlreadyExistsException("File already exists", Site, file);
				}
			}
			try
			{
				var fullPath = file.FullPath.Substring(0, file.FullPath.LastIndexOf(PathSeparator) + 1) + newName;
				Transcript.WriteLine(string.Format("Command: mv \"{0}\" \"{1}\"", file.FullPath, fullPath));
				_sftpClient.RenameFile(file.FullPath, fullPath);
				file.Name = newName;
				file.FullPath = fullPath;
			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.RenameFile, file);
					RenameFile(file, newName, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.RenameFile, file);
				}
			}
		}

		/// <summary>
		/// Moves the specified folder to the specified new location.
		/// </summary>
		/// <param name="folder">The folder to move.</param>
		/// <param name="newFolder">The location.</param>
		/// <param name="delete">(Not used)</param>
		/// <param name="sameDrive">(Not used) </param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void MoveDir(FSDirectory folder, FSDirectory newFolder, bool delete = true, bool sameDrive = true, bool retry = true)
		{
			// FolderPath joined with the separator and the name forms the target. For the root
			// folder this can produce a double separator, which then never equals FullPath.
			var newPath = newFolder.FolderPath + PathSeparator + folder.Name;
			if (folder.FullPath == newPath)
			{
				// if the folder don't have to be moved we just return
				return;
			}
			try
			{
				Transcript.WriteLine(string.Format("Command: mv \"{0}\" \"{1}\"", folder.FullPath, newPath));
				_sftpClient.RenameFile(folder.FullPath, newPath);
				folder.FullPath = newPath;
				folder.Parent = newFolder;
			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.MoveDirectory, folder);
					MoveDir(folder, newFolder, delete, sameDrive, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.MoveDirectory, folder);
				}
			}
		}

		/// <summary>
		/// Moves the specified file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="newFolder">The new folder.</param>
		/// <param name="delete">(Not used)</param>
		/// <param name="newFileName">The new name if the file is moved. The name can be different if we want to move the file.</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void MoveFile(FSFile file, FSDirectory newFolder, bool delete = true, string newFileName = null, bool retry = true)
		{
			var fileName = string.IsNullOrEmpty(newFileName) ? file.Name : newFileName;
			var newPath = newFolder.FolderPath + PathSeparator + fileName;

			if (file.FullPath == newPath)
			{
				// if the file don't have to be moved we just return
				return;
			}

			try
			{
				// An existing target file is moved aside first so that the rename can take its
				// place, and it is put back if the rename fails.
				string asidePath = null;
				if (_sftpClient.Exists(newPath))
				{
					asidePath = newPath + "." + Guid.NewGuid().ToString("N");
					_sftpClient.RenameFile(newPath, asidePath);
				}

				Transcript.WriteLine(string.Format("Command: mv \"{0}\" \"{1}\"", file.FullPath, newPath));
				try
				{
					_sftpClient.RenameFile(file.FullPath, newPath);
				}
				catch
				{
					if (asidePath != null)
					{
						_sftpClient.RenameFile(asidePath, newPath);
					}
					throw;
				}
				if (asidePath != null)
				{
					_sftpClient.DeleteFile(asidePath);
				}
				file.FullPath = newPath;
				file.Parent = newFolder;
			}
			catch (Exception ex)
			{
				if (retry && ex is SshConnectionException
					&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
				{
					Reconnect(ExceptionMethod.MoveFile, file);
					MoveFile(file, newFolder, delete, newFileName, false);
				}
				else
				{
					ThrowException(ex, ExceptionMethod.MoveFile, file);
				}
			}
		}

		/// <summary>
		/// Sets the element permissions .
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="mode">The Unix 3 digital mode. Example Unix(777) => "777"</param>
		/// <param name="retry">Indicates if we have to retry if a failure occured.</param>
		public override void SetPermissions(FSElement element, string mode, bool retry = true)
		{
			try
			{
				Transcript.WriteLine(string.Format("Command: chmod \"{0}\" \"{1}\"", mode, element.FullPath));
				// The mode string is parsed as decimal, so "755" is sent as 755 rather than octal
				// 755. A non-numeric string throws FormatException.
				_sftpClient.ChangePermissions(element.FullPath, short.Parse(mode));
			}
			catch (Exception ex)
			{
				// A plain SFTP "Failure" status is ignored, so the chmod fails silently.
				if (ex is SshException && ex.Message.Equals("Failure"))
				{
				}
				else
				{
					if (retry && ex is SshConnectionException
						&& (ex as SshConnectionException).Message != null && (ex as SshConnectionException).Message == "Client not connected.")
					{
						Reconnect(ExceptionMethod.SetPermissions, element);
						SetPermissions(element, mode, false);
					}
					else
					{
						ThrowException(ex, ExceptionMethod.SetPermissions, element);
					}
				}
			}
		}

		public override void ExecuteCommand(string command)
		{
			throw new NotSupportedException();
		}

		public override FSElement GetLinkTarget(FSElement element)
		{
			return null;
		}

		/// <summary>
		/// Checks the specified folder existance.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <returns>True if the folder exist, false if not.</returns>
		public override bool DirectoryExists(FSDirectory folder)
		{
			try
			{
				lock (_lock)
				{
					return _sftpClient.Exists(folder.FullPath);
				}
			}
			catch (SshConnectionException ex)
			{
				// Rethrow propagates the exception. The return only satisfies the compiler.
				Utils.Rethrow(ex);
				return true;
			}
		}

		#endregion

		/// <summary>
		/// This only checks whether the key file opens without a passphrase and maps each failure
		/// to a user-facing ConnectorException. Keys that need a passphrase report "Empty
		/// passphrase".
		/// </summary>
		public static void TryOpenKey(string fileName)
		{
			try
			{
				var pkFile = new PrivateKeyFile(fileName);
			}
			catch (SshException ex)
			{
				if (ex is SshPassPhraseNullOrEmptyException)
				{
					throw new ConnectorException("Empty passphrase", ExceptionMethod.None, null, null, ex);
				}
				else if (ex.Message.Contains("Invalid private key file.") || ex.Message.Contains("Invalid SSH2 private key."))
				{
					throw new ConnectorException("Invalid Ssh Private Key", ExceptionMethod.None, null, null, ex);
				}
				else
				{
					throw new ConnectorException(ex.Message, ExceptionMethod.None, null, null, ex);
				}
			}
		}

		#region Private Member Methods

		/// <summary>
		/// Retrieves the root folder of the server.
		/// </summary>
		private void SetRootDirectory()
		{
			if (RootPwd == null)
			{
				var pwd = _sftpClient.WorkingDirectory;
				string dirName = pwd.Substring(pwd.LastIndexOf(PathSeparator) + 1);

				SftpFileAttributes attrs = _sftpClient.GetAttributes(pwd);

				FSFolder root = new FSFolder(dirName, pwd);
				root.ModificationDate = attrs.LastWriteTime;
				root.Right = new FSRight(attrs.OwnerCanRead, attrs.OwnerCanWrite, attrs.OwnerCanExecute,
											attrs.GroupCanRead, attrs.GroupCanWrite, attrs.GroupCanExecute,
											attrs.OthersCanRead, attrs.OthersCanWrite, attrs.OthersCanExecute);

				root.Parent = null;
				root.Owner = attrs.UserId.ToString();
				root.Group = attrs.GroupId.ToString();

				RootPwd = root;

				CurrentPWD = RootPwd;
			}
		}

		/// <summary>
		/// Handles the received host key and checks it if necessary.
		/// </summary>
		private void SftpClient_HostKeyReceived(object sender, HostKeyEventArgs e)
		{
			// This builds the colon-separated lowercase hex form, so the bytes 0A 1B 2C become
			// "0a:1b:2c". Duplicate compares against FormatFingerPrint, so both must produce the
			// same text.
			_fingerprint = string.Empty;
			int i = 0;
			foreach (byte b in e.FingerPrint)
			{
				_fingerprint += string.Format("{0:x2}", b);
				if (i != e.FingerPrint.Length - 1)
				{
					_fingerprint += ":";
				}
				i++;
			}
			_keyLength = e.KeyLength;

			// A fingerprint that matches the configured one is trusted without asking. Anything
			// else goes to the HostKeyReceived subscribers. When there are none, the key is not
			// trusted.
			if (Configuration != null && Configuration.HostFingerPrint == _fingerprint)
			{
				e.CanTrust = true;
			}
			else
			{
				if (HostKeyReceived != null)
				{
					// The host key blob opens with a 4-byte big-endian length followed by that
					// many bytes of the algorithm name. For example, bytes 00 00 00 07 give a name
					// length of 7, read starting at offset 4.
					uint length = ((uint)e.HostKey[0] << 24) | ((uint)e.HostKey[1] << 16) | ((uint)e.HostKey[2] << 8) | e.HostKey[3];
					var algorithm = System.Text.Encoding.UTF8.GetString(e.HostKey, 4, (int)length);

					var args = new HostKeyReceivedEventArgs();
					args.FingerPrint = _fingerprint;
					args.Algorithm = algorithm;
					args.Size = e.KeyLength;
					HostKeyReceived(this, args);

					// This blocks the SSH.NET connect thread until a HostKeyReceived subscriber
					// sets Handled. If no handler ever sets it, Connect never returns. The default
					// CanTrust is kept until the subscriber decides.
					while (!args.Handled)
					{
						Thread.Sleep(200);
					}

					if (args.CanTrust)
					{
						Transcript.WriteLine("Accepting host key");
					}

					e.CanTrust = args.CanTrust;
				}
				else
				{
					e.CanTrust = false;
				}
			}
		}

		private static string FormatFingerPrint(byte[] fingerPrint)
		{
			return string.Join(":", fingerPrint.Select(b => string.Format("{0:x2}", b)).ToArray());
		}

		private void HandleSocketException(SocketException ex, ExceptionMethod method, FSElement element)
		{
			if (ex.SocketErrorCode == SocketError.HostNotFound ||
				ex.SocketErrorCode == SocketError.AddressNotAvailable ||
				ex.SocketErrorCode == SocketError.ConnectionRefused ||
				ex.SocketErrorCode == SocketError.TimedOut ||
				ex.SocketErrorCode == SocketError.NoData)
			{
				throw new UnreachableHostException("Host cannot be found", Site, ex);
			}
			else
			{
				ThrowException(ex, method, element);
			}
		}

		/// <summary>
		/// Gets the type of the specified file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <returns>Return the file type like on UNix systems.</returns>
		private string GetType(SftpFile file)
		{
			var type = string.Empty;

			if (file.IsDirectory)
			{
				type = "d";
			}
			else if (file.IsSymbolicLink)
			{
				type = "l";
			}
			else if (file.IsNamedPipe)
			{
				type = "p";
			}
			else if (file.IsSocket)
			{
				type = "s";
			}
			else if (file.IsCharacterDevice)
			{
				type = "c";
			}
			else if (file.IsBlockDevice)
			{
				type = "b";
			}
			else
			{
				type = "-";
			}

			return type;
		}

		private void Reconnect(ExceptionMethod method, FSElement element)
		{
			try
			{
				// This reuses the same client instance. If the reconnect fails, the error is
				// reported with the method of the operation that triggered it.
				_sftpClient.Connect();
			}
			catch (Exception ex)
			{
				ThrowException(ex, method, element);
			}
		}

		private void CleanKeepAliveTimer()
		{
			lock (_lock)
			{
				if (_keepAliveTimer != null)
				{
					_keepAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
					_keepAliveTimer.Dispose();
					_keepAliveTimer = null;
				}
			}
		}

		private void StartSendingKeepAlive()
		{
			CleanKeepAliveTimer();
			// The timer is created on a task, so _keepAliveTimer is assigned asynchronously. The
			// task shares the lock with CleanKeepAliveTimer and creates no timer once keep-alive
			// is off, the client is not connected or a timer already exists.
			Task.Factory.StartNew(() =>
			{
				lock (_lock)
				{
					if (!KeepAlive || !IsConnected || _keepAliveTimer != null)
					{
						return;
					}
					_keepAliveTimer = new Timer((state) => { SendKeepAlive(); });
					// The first keep-alive is sent after 15 s and then every 15 s.
					_keepAliveTimer.Change(TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
				}
			});
		}

		private void SendKeepAlive()
		{
			try
			{
				// Failures are swallowed so that a dropped connection does not raise exceptions on
				// the timer thread. IsConnected already skips the send once the client is gone.
				if (IsConnected)
				{
					_sftpClient.SendKeepAlive();
				}
			}
			catch (Exception)
			{ }
		}

		public override Transfer PrepareSend(FSElement path)
		{
			// The Send and Receive names are paired with the opposite TransferType values,
			// Download and Upload.
			return new SshTransfer(this, path, TransferType.Download);
		}

		public override Transfer PrepareReceive(FSElement path)
		{
			return new SshTransfer(this, path, TransferType.Upload);
		}

		public override void EndSend(Transfer transfer)
		{
			transfer.Close();
		}

		public override void EndReceive(Transfer transfer)
		{
			transfer.Close();
		}

		/// <summary>
		/// This returns an idle pooled connection and marks it in use. At most 4 connections are
		/// created. When all are busy, the caller polls every 100 ms until ReleasePooledConnection
		/// frees one, with no timeout.
		/// </summary>
		public override PooledConnection GetPooledConnection()
		{
			PooledSftpConnection connect;
			lock (_lock)
			{
				if (_pooledConnections == null)
				{
					_pooledConnections = new List<PooledSftpConnection>();
				}
				if (_pooledConnections.Count < 4)
				{
					PooledSftpConnection connection = null;
					try
					{
						connection = new PooledSftpConnection(this);
						_pooledConnections.Add(connection);
					}
					catch (InvalidOperationException ex)
					{
						// The failed connection is never added to the list. The error is passed on
						// when the host is unreachable or when no other connection can be waited for.
						if (_pooledConnections.Count == 0 || (ex.Message != null && ex.Message == "Server string is null or empty."))
						{
							throw;
						}
					}
				}
			}

			connect = null;
			while (connect == null)
			{
				lock (_lock)
				{
					// Selecting and marking the connection happen under the same lock, so two
					// callers can never take the same connection.
					connect = _pooledConnections.FirstOrDefault(c => !c.IsInUse);
					if (connect != null)
					{
						connect.IsInUse = true;
					}
				}
				if (connect == null)
				{
					Thread.Sleep(100);
				}
			}
			return connect;
		}

		public override void ReleasePooledConnection(PooledConnection connection)
		{
			PooledSftpConnection connect = null;
			lock (_lock)
			{
				connect = _pooledConnections.FirstOrDefault(c => c == connection);
				if (connect != null)
				{
					connect.IsInUse = false;
				}
			}
		}

		public override void DisconnectPooledConnection(int connectionsToReleaseCount = 1)
		{
			IEnumerable<PooledSftpConnection> unused = null;
			lock (_lock)
			{
				// The filtered list is copied under this lock, so Count and Take work on a snapshot.
				// Entries taken into use since then are dropped again below before disconnecting.
				unused = _pooledConnections.Where(c => !c.IsInUse).ToList();
			}
			if (unused == null || unused.Count() == 0)
			{
				return;
			}

			List<PooledSftpConnection> toDisconnect = unused.Take(connectionsToReleaseCount).ToList();
			lock (_lock)
			{
				toDisconnect.RemoveAll(c => c.IsInUse);
				toDisconnect.ForEach(conn =>
				{
					conn.Client.Disconnect();
				});

				// The loop walks backwards so that RemoveAt does not shift the indices still to be
				// visited.
				for (int i = _pooledConnections.Count - 1; i >= 0; i--)
				{
					if (toDisconnect.Contains(_pooledConnections[i]))
					{
						_pooledConnections.RemoveAt(i);
					}
				}
			}
		}
		#endregion

	}
}
