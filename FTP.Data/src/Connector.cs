/*
 * Base class for the storage back ends. Each back end supplies connection, listing, directory and
 * file operations, the start and end of transfers, and a connection pool. The base keeps the
 * shared state: site, path separator, working directory, transcript, upload headers and
 * configuration. It also raises the connect and disconnect events and turns any exception into a
 * ConnectorException. A transfer takes a pooled connection when it is created and must release it
 * through ReleasePooledConnection when it finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FTP.Data.Connectors.Events;
using FTP.Data.Connectors.Exceptions;
using FTP.Data.Transcripts;
using FTP.Managers;
using System.Net.NetworkInformation;
namespace FTP.Data
{
    public abstract class Connector
    {
        #region Data Member

        /// <summary>
        /// Default root is "/", matching the default separator below.
        /// </summary>
        private String _defaultRootDirectoryPath = @"/";

        protected Connector() { }
        
        private String _pathSeparator = "/";
        private Site _site;
        private Listener _transcript;
        private bool _keepAlive = false;
       
        private FSDirectory _currentpwd;
        #endregion Data Member
        #region Methods

        public abstract void Connect(Site site);

        public abstract void Disconnect();

        public abstract void RetrieveChilds(FSElement element, bool recurse, bool retry = true);

        public abstract FSDirectory RetrieveParent(FSElement element, bool list = true);

        public abstract void List();
		
		protected abstract void SetWorkingDirectory(String newDirectory, bool retry = true);
		
		public abstract void SetWorkingDirectory(FSDirectory folder, bool retry = true, bool reListContent = true);

        public abstract FSDirectory GetWorkingDirectory();
        
		public abstract FSDirectory GetRootDirectory();
        
		public abstract void CreateDir(FSDirectory folder, bool retry = true);

        public abstract void CreateFile(FSFile file, bool retry = true);

        public abstract void DeleteDir(FSDirectory folder, bool retry = true);

        public abstract void DeleteFile(FSFile file, bool retry = true);

        public abstract void RenameDir(FSDirectory folder, String newName, bool retry = true);

        public abstract void RenameFile(FSFile file, String newName, bool retry = true);

        public abstract void MoveDir(FSDirectory folder, FSDirectory newFolder, bool delete = true, bool sameDrive = true, bool retry = true);

        public abstract void MoveFile(FSFile file, FSDirectory newFolder, bool delete = true, String newFileName = null, bool retry = true);

		public abstract void SetPermissions(FSElement element, String mode, bool retry = true);
		
		public abstract void ExecuteCommand(String command);
        
		public abstract bool DirectoryExists(FSDirectory folder);
		
		public abstract FSElement GetLinkTarget(FSElement element);

        public abstract Transfer PrepareSend(FSElement path);


        public abstract Transfer PrepareReceive(FSElement path);


        public abstract void EndSend(Transfer transfer);

        public abstract void EndReceive(Transfer transfer);


        /// <summary>
        /// The caller owns the returned connection until it passes it back to
        /// ReleasePooledConnection.
        /// </summary>
        public abstract PooledConnection GetPooledConnection();

        public abstract void ReleasePooledConnection(PooledConnection connection);
        public abstract void DisconnectPooledConnection(int connectionsToReleaseCount = 1);

        #endregion Methods


        #region Private Method

        /// <summary>
        /// Raises Connected only when there is at least one subscriber.
        /// </summary>
        protected virtual void OnConnected(ConnectedToHostEventArgs e)
        {
            if (Connected != null)
                Connected(this, e);
        }

        protected virtual void OnDisconnected(DisconnectFromHostEventArgs e)
        {
            if (Disconnected != null)
                Disconnected(this, e);
        }
       
       
        
        /// <summary>
        /// Anything that is not an FSFile goes to DeleteDir. Both calls pass retry as true.
        /// </summary>
        public void DeleteElt(FSElement elt)
        {
            if (elt is FSFile)
                DeleteFile((FSFile)(elt), true);
            else
                DeleteDir(elt as FSDirectory, true);
        }
        #endregion Private Method
        #region Event

        public event EventHandler<ConnectedToHostEventArgs> Connected;
        public event EventHandler<DisconnectFromHostEventArgs> Disconnected;

        #endregion Event

        #region Helpers
        /// <summary>
        /// Never returns. A ConnectorException is rethrown unchanged; any other exception is
        /// wrapped with its message, the failing method, the current Site and the element, and is
        /// kept as the inner exception.
        /// </summary>
        internal void ThrowException(Exception exception, ExceptionMethod method, FSElement element = null)
        {
            if (exception is ConnectorException)
                throw exception;
            else
                throw new ConnectorException(exception.Message, method, Site, element, exception);
        }
        #endregion Helpers

        #region Properties
        /// <summary>
        /// Created on first access; every later access returns that same instance.
        /// </summary>
        public Listener Transcript
        {
            get
            {
                if (_transcript == null)
                    _transcript = new Listener();
                return _transcript;
            }
        }
        public string DefaultRootDirectoryPath
        {
            get { return _defaultRootDirectoryPath; }
            set { _defaultRootDirectoryPath = value; }
        }
        /// <summary>
        /// AzureTransfer.CreateDir uses this to split paths into parent and name.
        /// </summary>
        public string PathSeparator
        {
            get { return _pathSeparator; }
            set { _pathSeparator = value; }
        }
        public FTP.Managers.Site Site
        {
            get { return _site; }
            protected set { _site = value; }
        }
        public virtual bool DeletePermanently
        {
            get;
            set;
        }
        public virtual bool KeepAlive
        {
            get { return _keepAlive; }
            set { _keepAlive = value; }
        }
        /// <summary>
        /// Read by AzureTransfer.Close after an upload; a null list means no headers are applied.
        /// </summary>
        public virtual System.ComponentModel.BindingList<CloudHeader> UploadHeaders
        {
            get;
            set;
        }
        /// <summary>
        /// Throws NetworkUnavailableException when no network interface is available; otherwise it
        /// does nothing.
        /// </summary>
        public void ConnectionAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                throw new NetworkUnavailableException("The network is unavailable");
        }

        public virtual bool IsConnected
        { get; set; }
        public ConnectorConfiguration Configuration { get; set; }
        /// <summary>
        /// Backing store for the working directory kept by derived connectors.
        /// </summary>
        protected FSDirectory CurrentPWD
        {
            get { return _currentpwd; }
            set { _currentpwd = value; }
        }

		public FSDirectory RootPwd { get; set; }

        #endregion Properties

    }
}
