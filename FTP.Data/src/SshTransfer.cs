/*
 * Moves one file over SFTP through a stream borrowed from the SshConnector's connection pool. The
 * constructor takes a pooled connection and opens a write stream for uploads or a read stream for
 * downloads, logging the command to the connector's transcript. Read and Write then pass through
 * to that stream until Close, which closes it and hands the connection back. A successfully
 * constructed transfer therefore needs Close to return its connection. A constructor that fails
 * returns the connection itself.
 */
using System.IO;
using FTP.Data;
using Renci.SshNet.Sftp;

namespace FTP.Data
{
    public class SshTransfer : Transfer
    {
        private SftpFileStream _fileStream;
        private SshConnector _connector;
        private PooledSftpConnection _pooledConnection;

        public SshTransfer(SshConnector connection, FSElement element, TransferType type)
        {
            _connector = connection;
            _pooledConnection = connection.GetPooledConnection() as PooledSftpConnection;
            try
            {
                // Directories open no stream, so _fileStream stays null and such a transfer only
                // serves CreateDir.
                if (element is FSFile)
                {
                    if (type == TransferType.Upload)
                    {
                        _connector.Transcript.WriteLine("Command: put \"" + element.FullPath + "\"");
                        // FileMode.Create makes a new remote file or truncates an existing one.
                        _fileStream = _pooledConnection.Client.Open(element.FullPath, FileMode.Create, FileAccess.Write);
                    }
                    else
                    {
                        _connector.Transcript.WriteLine("Command: get \"" + element.FullPath + "\"");
                        _fileStream = _pooledConnection.Client.OpenRead(element.FullPath);
                    }
                }
            }
            catch
            {
                // Returns the connection before rethrowing, since the caller never receives this
                // object to call Close on.
                _connector.ReleasePooledConnection(_pooledConnection);
                throw;
            }
        }

        public override byte[] Read(int length, out int nbRead)
        {
            // Allocates a new buffer of the requested size on each call; only the first nbRead
            // bytes are valid, and nbRead is 0 at the end of the stream.
            byte[] stream = new byte[length];
            nbRead = _fileStream.Read(stream, 0, length);

            return stream;
        }

        public override void Write(byte[] stream, int length)
        {
            _fileStream.Write(stream, 0, length);
        }

        public override void CreateDir(FSDirectory directory)
        {
            // A known parent is used directly as the working directory; otherwise one is built
            // from the path below.
            if (directory.Parent != null)
                _connector.SetWorkingDirectory(directory.Parent, true, true);
            else
            {
                // Cuts at the last separator: "/home/a" gives "/home", while "/a" gives "", which
                // falls back to the separator itself. A path with no separator makes Substring
                // throw.
                string fullPath = directory.FullPath.Substring(0, directory.FullPath.LastIndexOf(_connector.PathSeparator));
                if (string.IsNullOrEmpty(fullPath))
                    fullPath = _connector.PathSeparator;
                // The built root folder is named after its last segment: "home" for "/home" and ""
                // for the separator root.
                FSFolder root = new FSFolder(fullPath.Substring(fullPath.LastIndexOf(_connector.PathSeparator) + 1), fullPath);
                _connector.SetWorkingDirectory(root, true, true);
            }

            // CreateDir is skipped for a directory that already exists.
            if (!_connector.DirectoryExists(directory))
                _connector.CreateDir(directory, true);
        }

        public override void Close()
        {
            // Errors closing the stream are passed on to the caller, and the finally block always
            // returns the pooled connection.
            try
            {
                if (_fileStream != null)
                    _fileStream.Close();
            }
            finally
            {
                _connector.ReleasePooledConnection(_pooledConnection);
            }
        }
    }
}
