/*
 * Moves one S3 object between the program and a bucket, either reading it in chunks or uploading a
 * whole stream through the SDK's TransferUtility. The constructor borrows a pooled connection,
 * resolves the bucket and key from the element, and builds a client for the bucket's location. For
 * a file it prepares either an upload request, with configured headers matched by extension, or a
 * GetObjectRequest. Read issues the GET on its first call and then reads the response stream.
 * Close disposes the response and returns the pooled connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Amazon.S3.Transfer;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using FTP.Data.Connectors;

namespace FTP.Data
{
    public class S3Transfer : Transfer
    {
        #region Fields

        /// <summary>
        /// Set by Read from the GET response; Close closes it.
        /// </summary>
        Stream _stream = null;

        /// <summary>
        /// Built by the constructor only when an FSFile is uploaded; Write(Stream) adds the input
        /// stream and sends it.
        /// </summary>
        TransferUtilityUploadRequest _transferUtilityUploadRequest = null;

        /// <summary>
        /// Close returns _pooledConnection to this connector. Logging, headers and directory work
        /// go through the pooled connection's connector instead.
        /// </summary>
        S3Connector _connector = null;
        PooledS3Connection _pooledConnection = null;

        /// <summary>
        /// A GetObjectRequest object used to retrieve objcets from S3.
        /// </summary>
        private GetObjectRequest _gor = null;

        /// <summary>
        /// Instance of the S3 Client
        /// </summary>
        private AmazonS3Client _client = null;

        /// <summary>
        /// Response from S3 when the file has been retrieved.
        /// </summary>
        private GetObjectResponse _response = null;

        #endregion Fields

        #region Properties

        /// <summary>
        /// When set, Write(Stream) attaches this to the upload request's progress event before
        /// sending.
        /// </summary>
        public EventHandler<UploadProgressArgs> Handler { get; set; }

        #endregion

        #region Constructors

        public S3Transfer(S3Connector connector, FSElement element, TransferType type)
        {
            _connector = connector;
            _pooledConnection = connector.GetPooledConnection() as PooledS3Connection;

            String bucketName = _connector.GetBucketName(element);
            String s3Key = _connector.GetKey(element);

            // The client is built from the pooled connection's connector, using the location
            // returned for the bucket name.
            _client = (_pooledConnection.Connector as S3Connector).GetS3Client(_connector.GetBucketLocation(bucketName));

            // Requests are prepared only for files; for any other element both stay null.
            if (element is FSFile)
            {
                if (type == TransferType.Upload)
                {
                    _pooledConnection.Connector.Transcript.WriteLine(String.Format("Command: send \"{0}\"", element.FullPath));

                    _transferUtilityUploadRequest = new TransferUtilityUploadRequest();
                    _transferUtilityUploadRequest.BucketName = bucketName;
                    _transferUtilityUploadRequest.Key = s3Key;

                    // These headers are used for send only.  Receiving is handled manually.
                    if (_pooledConnection.Connector.UploadHeaders != null)
                    {
                        string ext = Utils.GetExtension(element.Name);
                        // Headers may store the extension with or without a leading dot, so both
                        // forms are compared. For example, if GetExtension returns ".css", headers
                        // with Extension ".css" or "css" both match.
                        string extnDot = ext;
                        if (ext.StartsWith("."))
                        {
                            extnDot = ext.Remove(0, 1);
                        }
                        // Only headers marked for S3 or for both cloud types apply. When several
                        // matching headers share a name, the last one wins because each assignment
                        // overwrites the one before.
                        foreach (CloudHeader h in _pooledConnection.Connector.UploadHeaders.Where(c => (c.Extension.Equals(ext) || c.Extension.Equals(extnDot)) && ((c.Type == CloudType.S3) || (c.Type == CloudType.Both))))
                        {
                            if (h.Name == HttpHeader.ContentEncoding)
                            {
                                _transferUtilityUploadRequest.Headers["Content-Encoding"] = h.Value;
                            }

                            if (h.Name == HttpHeader.ContentLanguage)
                            {
                                _transferUtilityUploadRequest.Headers["Content-Language"] = h.Value;
                            }

                            if (h.Name == HttpHeader.ContentType)
                            {
                                _transferUtilityUploadRequest.ContentType = h.Value;
                            }
                        }
                    }
                }
                else
                {
                    _pooledConnection.Connector.Transcript.WriteLine(String.Format("Command: receive \"{0}\"", element.FullPath));

                    _gor = new GetObjectRequest()
                    {
                        BucketName = bucketName,
                        Key = s3Key
                    };
                }
            }
        }

        #endregion Constructors

        #region Methods

        public override byte[] Read(int length, out int nbRead)
        {
            // The object is fetched on the first Read only; later calls continue from the same
            // response stream.
            if (_response == null)
            {
                _response = _client.GetObject(_gor);
                _stream = _response.ResponseStream;
            }

            byte[] buffer = new byte[length];
            // nbRead may be less than length, and 0 marks the end of the object. The buffer is
            // always length bytes long, so callers must use only the first nbRead bytes.
            nbRead = _stream.Read(buffer, 0, length);
            return buffer;
        }

        public override void Write(byte[] stream, int length)
        {
            _stream.Write(stream, 0, length);
        }

        public void Write(Stream stream)
        {
            // Rewinding uploads the whole stream regardless of where the caller left its position,
            // so the stream must be seekable.
            stream.Position = 0;
            TransferUtility tu = new TransferUtility(_client as IAmazonS3);
            if (Handler != null)
            {
                _transferUtilityUploadRequest.UploadProgressEvent += Handler;
            }
            _transferUtilityUploadRequest.InputStream = stream;
            _transferUtilityUploadRequest.WithAutoCloseStream(true); // this will close the stream when we're done.  Don't close it twice.
            // Upload blocks until the transfer completes.
            tu.Upload(_transferUtilityUploadRequest);
        }

        public override void CreateDir(FSDirectory directory)
        {
            // When there is no parent object, the parent path is cut from FullPath at the last
            // separator, and an empty result means the root. With "/" as separator, "/a/b" gives
            // parent "/a" named "a", while "/a" gives "", which becomes "/" with the name "".
            if (directory.Parent == null)
            {
                string parentPath = directory.FullPath.Substring(0, directory.FullPath.LastIndexOf(_pooledConnection.Connector.PathSeparator));
                if (String.IsNullOrEmpty(parentPath))
                {
                    parentPath = _pooledConnection.Connector.PathSeparator;
                }
                FSFolder parent = new FSFolder(parentPath.Substring(parentPath.LastIndexOf(_pooledConnection.Connector.PathSeparator) + 1), parentPath);
                // Both branches move the working directory to the parent first, so the existence
                // check and creation below run relative to it.
                _pooledConnection.Connector.SetWorkingDirectory(parent, true, true);
            }
            else
            {
                _pooledConnection.Connector.SetWorkingDirectory(directory.Parent, true, true);
            }

            if (!_pooledConnection.Connector.DirectoryExists(directory))
            {
                _pooledConnection.Connector.CreateDir(directory, true);
            }
        }

        public override void Close()
        {
            try
            {
                if (_stream != null)
                {
                    _stream.Close();
                }
                if (_response != null)
                {
                    _response.Dispose();
                }

                // With _response cleared, a later Read would issue a fresh GET.
                _response = null;
            }
            finally
            {
                // The finally returns the pooled connection even when closing the stream or
                // disposing the response throws.
                _connector.ReleasePooledConnection(_pooledConnection);
            }
        }

        #endregion Methods
    }
}
