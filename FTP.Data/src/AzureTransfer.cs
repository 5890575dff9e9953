/*
 * Streams one file between the local side and Azure blob storage, on a pooled connection taken in
 * the constructor and held until Close returns it to the connector. Uploads are sent as numbered
 * blocks, one per Write call, and committed together with any matching HTTP headers when Close
 * runs. Downloads read from a blob stream opened at construction and closed in Close. CreateDir
 * works through the connector rather than the blob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.WindowsAzure.StorageClient;
using System.IO;
using FTP.Data.Connectors;

namespace FTP.Data
{
    public class AzureTransfer : Transfer
    {
        #region Data Members

        /// <summary>
        /// Set only when the element is a file; null for directories.
        /// </summary>
        private CloudBlob _blob;
        /// <summary>
        /// Opened only for a file download; Close checks it for null before closing.
        /// </summary>
        private BlobStream _blobStream;
        /// <summary>
        /// Block IDs in the order they were put; Close commits them in this order, so the blob's
        /// content follows the order of Write calls.
        /// </summary>
        private List<string> _blockIDList;
        private TransferType _type;
		private AzureConnector _connector;
		private PooledAzureConnection _pooledConnection;
		private FSElement _element;

        #endregion Data Members

        #region Constructors

        public AzureTransfer(AzureConnector connector, FSElement element, TransferType type)
        {
			_connector = connector;
			// The connection is held for the whole transfer and is handed back in Close or, if
			// setup fails, in the catch below.
			_pooledConnection = connector.GetPooledConnection() as PooledAzureConnection;
            try
            {
                _element = element;
                _type = type;
                if (element is FSFile)
                {


                    // The first character of FolderPath is dropped to get the container name, e.g.
                    // "/photos" gives container "photos".
                    _blob = _pooledConnection.BlobClient.GetContainerReference(element.FolderPath.Substring(1)).GetBlobReference(element.Name);
                    if (type == TransferType.Upload)
                    {
                        _pooledConnection.Connector.Transcript.WriteLine(string.Format("Command: send \"{0}\"", element.FullPath));
                        _blockIDList = new List<string>();
                    }
                    else
                    {
                        _pooledConnection.Connector.Transcript.WriteLine(string.Format("Command: receive \"{0}\"", element.FullPath));

                        _blobStream = _blob.OpenRead();
                    }

                }
            
            }
            catch
            {
                // The pooled connection goes back to the pool before the exception is rethrown.
                _connector.ReleasePooledConnection(_pooledConnection);
                throw;
            }
        }

        #endregion Constructors

        #region Methods impl

        /// <summary>
        /// The returned buffer is always length bytes long; only the first nbRead of them hold
        /// data.
        /// </summary>
        public override byte[] Read(int length, out int nbRead )
        {
            byte[] b = new byte[length];

            nbRead =_blobStream.Read(b, 0, length);
            return b;

        }

        public override void Write(byte[] stream, int length)
        {
            using (MemoryStream streamData = new MemoryStream(stream, 0, length))
            {

                // Each block ID is six characters, so every ID of one blob has the same length, as
                // Azure requires. The block count's digits are written from the last slot
                // backwards and unused slots stay '\0'. E.g. count 12 gives four '\0' characters,
                // then '2', then '1'.
                char[] blockId = new char[6];
                string val = _blockIDList.Count().ToString();
                for (int i = blockId.Length - 1; i > blockId.Length - val.Length - 1; i--)
                {
                    blockId[i] = val[blockId.Length - i - 1];

                }
                string blockIdBase64Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(blockId));
                _blockIDList.Add(blockIdBase64Encoded);
                _blob.ToBlockBlob.PutBlock(blockIdBase64Encoded, streamData, null);
            }
        }

        public override void CreateDir(FSDirectory directory)
        {
            // With a parent known the working directory is moved to that parent; without one it
            // is moved to the folder derived from the path's text before the last separator.
            if (directory.Parent != null)
            {
                _pooledConnection.Connector.SetWorkingDirectory(directory.Parent);
            }
            else
            {
                // E.g. "/a/b" gives parent "/a" and folder name "a"; "/a" gives an empty string,
                // replaced by the separator, which yields an empty name.
                string prnt = (directory.FullPath.Substring(0, directory.FullPath.LastIndexOf(_pooledConnection.Connector.PathSeparator)));
                if (string.IsNullOrEmpty(prnt))
                    prnt = _pooledConnection.Connector.PathSeparator;
                FSFolder destDir = new FSFolder(prnt.Substring(prnt.LastIndexOf(_pooledConnection.Connector.PathSeparator) + 1), prnt);
                _pooledConnection.Connector.SetWorkingDirectory(destDir);

            }
            // The folder is created only if it is not already present.
            if (!_pooledConnection.Connector.DirectoryExists(directory))
            {
                _pooledConnection.Connector.CreateDir(directory);
            }
        }

        public override void Close()
        {
            try
            {
                if (_type == TransferType.Upload && _element is FSFile)
                {
                    // Commits the blocks put by Write; nothing uploaded is visible until this
                    // call.
                    _blob.ToBlockBlob.PutBlockList(_blockIDList);
                    //add http headers
                    if (_pooledConnection.Connector.UploadHeaders != null)
                    {
                        string ext = Utils.GetExtension(_element.Name);
                        string extnDot = ext;
                        if (ext.StartsWith("."))
                        {
                            extnDot = ext.Remove(0, 1);
                        }
                        // An extension matches with or without its leading dot, and only headers
                        // meant for Azure or for both clouds apply.
                        var headerslist = _pooledConnection.Connector.UploadHeaders.Where(c => (c.Extension.Equals(ext) || c.Extension.Equals(extnDot)) && (c.Type == CloudType.Azure || c.Type == CloudType.Both));
                        // Loads the blob's current properties so that SetProperties keeps the ones
                        // no header changes. If two headers share a name, the later one wins.
                        _blob.FetchAttributes();
                        foreach (var cloudHeader in headerslist)
                        {
                            if (cloudHeader.Name == HttpHeader.ContentEncoding)
                            {
                                _blob.Properties.ContentEncoding = cloudHeader.Value;
                            }
                            if (cloudHeader.Name == HttpHeader.ContentLanguage)
                            {
                                _blob.Properties.ContentLanguage = cloudHeader.Value;
                            }
                            if (cloudHeader.Name == HttpHeader.ContentType)
                            {
                                _blob.Properties.ContentType = cloudHeader.Value;
                            }
                        }
                        _blob.SetProperties();
                    }
                }
                else if (_blobStream != null)
                {
                    _blobStream.Close();
                }
            }
            finally
            {
                // Runs even when committing or closing throws, so the connection held since
                // construction is always released.
                _connector.ReleasePooledConnection(_pooledConnection);
            }
        }
        #endregion Methods

    }
}
