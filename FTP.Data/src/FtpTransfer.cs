/*
 * Moves the bytes of one remote file over a pooled FTP connection, and creates remote directories
 * on that same connection. The constructor borrows a pooled connection from the FtpConnector. For
 * files only, it also opens a read or write data stream on that connection. Read and Write go
 * straight to that stream. Close must be called when the transfer ends, so that the stream is shut
 * and the connection goes back to the pool.
 */
using System;
using System.Net.FtpClient;


namespace FTP.Data
{
    public class FtpTransfer : Transfer
    {
        FtpDataStream _dataStream;
        PooledFtpConnection _pooledConnection;
        FtpConnector _connector;
        public FtpTransfer(FtpConnector connection, FSElement element, TransferType type)
        {
            _connector = connection;
            // The connection borrowed here is handed back either in the catch below or in Close,
            // so each instance holds one connection until Close.
            _pooledConnection = connection.GetPooledConnection() as PooledFtpConnection;
            try
            {
                // For anything other than an FSFile no stream is opened, and _dataStream stays
                // null, which Close tolerates.
                if (element is FSFile)
                {
                    if (type == TransferType.Upload)
                        _dataStream = _pooledConnection.Client.OpenFile(element.FullPath, FtpFileAccess.Write);
                    else
                        _dataStream = _pooledConnection.Client.OpenFile(element.FullPath, FtpFileAccess.Read);
                }
            }
            catch
            {
                // If opening the file fails, the borrowed connection is returned before
                // rethrowing, because an object whose constructor threw never reaches Close.
                connection.ReleasePooledConnection(_pooledConnection);
                throw;
            }
        }


        public override byte[] Read(int length, out int nbRead)
        {
            // A fresh buffer of the requested length is allocated on each call, and only its first
            // nbRead bytes hold data.
            byte[] buffer = new byte[length];
            nbRead = _dataStream.Read(buffer, 0, length);
            return buffer;
        }

        public override void Write(byte[] stream, int length)
        {
            _dataStream.Write(stream, 0, length);
        }

        public override void CreateDir(FSDirectory directory)
        {
            if (directory.Parent != null)
            {
                _pooledConnection.Connector.SetWorkingDirectory(directory.Parent,true, true);
            }
            else
            {
                // With no Parent object, the parent path is cut from FullPath at the last
                // separator. For example, "/a/b" gives "/a" with folder name "a", while "/b" gives
                // an empty string, which is replaced by the separator itself.
                String dirParentName = directory.FullPath.Substring(0,directory.FullPath.LastIndexOf(_pooledConnection.Connector.PathSeparator));
                if (String.IsNullOrEmpty(dirParentName))
                    dirParentName = _pooledConnection.Connector.PathSeparator;
                FSFolder folder = new FSFolder(dirParentName.Substring(dirParentName.LastIndexOf(_pooledConnection.Connector.PathSeparator)+1),dirParentName);
                _pooledConnection.Connector.SetWorkingDirectory(folder,true,true);
            }
                
            // Creation is skipped when the directory already exists on the server.
            if (!_pooledConnection.Connector.DirectoryExists(directory))
                _pooledConnection.Connector.CreateDir(directory,true);
        }

        public override void Close()
        {
            try
            {
                if (_dataStream != null)
                {
                    _dataStream.Close();
                    _dataStream.Dispose();
                }
            }
            catch
            {
                try
                {
                    // If Close or Dispose throws, Dispose is tried again with its own errors
                    // swallowed, and the first exception is then rethrown.
                    _dataStream.Dispose();
                }
                catch
                {
                }
                throw;
            }
            finally
            {
                // This runs on success and on failure alike, so the pooled connection is returned
                // in every case.
                _connector.ReleasePooledConnection(_pooledConnection);
            }
        }

    }


}
