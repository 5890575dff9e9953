/*
 * Presents an Amazon S3 account as a file tree: the root "/" holds one folder per bucket, and
 * inside a bucket, keys split on "/" show up as folders and files, where an empty object whose key
 * ends in "/" stands for a folder. Paths are kept as "/bucket/key", and GetBucketName, GetKey and
 * GetPrefix cut them apart. Most operations first ask the main client made in Connect for the
 * bucket's region, then build a client for that region with GetS3Client, so Connect must run
 * first. Renames and moves copy objects and then delete the sources, and SetupACL and
 * InternalSetPermissions map FSRight flags to S3 ACL grants and back. Most public operations wrap
 * an Internal helper and turn web and S3 errors into connector exceptions. GetPooledConnection
 * hands out pooled connections from a list, guarded by _lock, that duplicates share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Net;

using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;

using FTP.Managers;
using FTP.Data.Connectors;
using FTP.Data.Connectors.Exceptions;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Threading;

namespace FTP.Data
{
    /// <summary>
    /// This class handle Amazon S3 connection.
    /// </summary>
    public class S3Connector : Connector
    {
        /// <summary>
        /// Main client built by PrepareConnection during Connect, always for the USEast1 region
        /// unless ServiceUrl overrides it. It lists buckets, looks up bucket locations, creates
        /// buckets and checks bucket existence. Disconnect sets it to null, so every call that
        /// needs a bucket location throws until Connect runs again.
        /// </summary>
        private AmazonS3Client _amazonS3Client;

        /// <summary>
        /// Set only when Connect gets through client creation and the first directory listing
        /// without an exception, and cleared by Disconnect.
        /// </summary>
        private bool _connected;

        /// <summary>
        /// The pool of connector of the same Amazon s3 account allowing simultaneous operations.
        /// </summary>
        private List<PooledS3Connection> _pooledConnections;

        /// <summary>
        /// Guards _pooledConnections and the IsInUse flag of each entry for this instance; every
        /// read or change of either below happens inside a lock on it.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// The Amazon S3 client used by this connector.
        /// </summary>
        public AmazonS3Client S3Client
        {
            get { return this._amazonS3Client; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public override bool IsConnected
        {
            get { return this._connected; }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        public override BindingList<CloudHeader> UploadHeaders
        {
            // Handed on to duplicates and copied onto a pooled connector each time
            // GetPooledConnection gives one out, so those connectors upload with the headers set
            // here.
            get;
            set;
        }

        /// <summary>
        /// Creates the bucket through the main client, with no location set on the request, then
        /// reads the new bucket's ACL back. This fills in the owner and the rights that
        /// InternalSetPermissions later needs. It returns the same folder instance it was given,
        /// now updated.
        /// </summary>
        private FSDirectory InternalCreateBucket(FSDirectory folder)
        {
            PutBucketRequest putBucketRequest = new PutBucketRequest();
            putBucketRequest.BucketName = folder.Name;

            this._amazonS3Client.PutBucket(putBucketRequest);

            GetACLRequest getACLRequest = new GetACLRequest();
            getACLRequest.BucketName = folder.Name;

            GetACLResponse getACLResponse = this._amazonS3Client.GetACL(getACLRequest);

            // The owner is kept as (canonical id, display name). InternalSetPermissions rebuilds
            // grants and the ACL owner from these two values, so an element without S3Owner cannot
            // have its permissions set.
            folder.S3Owner = new Tuple<string, string>(getACLResponse.AccessControlList.Owner.Id, getACLResponse.AccessControlList.Owner.DisplayName); 
            folder.Right = this.SetupACL(getACLResponse.AccessControlList);

            return folder;
        }

        /// <summary>
        /// Writes the zero-length marker object that makes a folder visible inside a bucket. For
        /// FullPath "/photos/2020" with the "/" separator, the bucket is "photos" and the key is
        /// "2020/". The folder gets default rights, and no ACL is read back, so S3Owner stays as
        /// the caller set it. It returns the same folder instance.
        /// </summary>
        private FSDirectory InternalCreateDirectory(FSDirectory folder)
        {
            string bucketName = this.GetBucketName(folder);
            // Each object-level call asks the main client for the bucket's region and then builds
            // a client for that region. That costs one extra request per operation, and it needs a
            // live connection.
            string bucketLocation = this.GetBucketLocation(bucketName);
            AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

            PutObjectRequest putObjectRequest = new PutObjectRequest();
            putObjectRequest.BucketName = bucketName;
            putObjectRequest.Key = this.GetKey(folder) + this.PathSeparator;
            // An empty body gives a zero-length object. RetrieveObjects skips such a marker when
            // it lists its own folder, because the key left after the prefix is empty.
            putObjectRequest.ContentBody = string.Empty;

            s3Client.PutObject(putObjectRequest);

            folder.Right = new FSRight();

            return folder;
        }

        /// <summary>
        /// Retrieves the elements of the bucket/folder.
        /// </summary>
        private void InternalRetrieveChild(FSElement element, bool recurse)
        {
            // The root's children are buckets and come from ListBuckets. Any other directory is
            // listed by key prefix. A file element matches neither branch and nothing is listed.
            if (element.Equals(this.RootPwd))
            {
                this.RetrieveBuckets(element, recurse);
                return;
            }
            else if (element is FSDirectory)
            {
                this.RetrieveObjects(element, recurse);
            }
        }
        
        /// <summary>
        /// Deletes depth first: it reloads the folder's direct children from S3, deletes files and
        /// recurses into subfolders, and only then removes the folder itself. The folder is removed
        /// as a bucket when its parent is the root, otherwise by deleting its marker object.
        /// Emptying comes first because S3 refuses to delete a bucket that still holds objects.
        /// </summary>
        private void InternalDeleteDir(FSDirectory folder)
        {
            // The children are read from S3 rather than taken from the in-memory tree, so anything
            // added since the last listing is deleted as well.
            this.InternalRetrieveChild(folder, false);

            if (folder.Childs.Count > 0)
            {
                foreach (FSElement fsElement in folder.Childs)
                {
                    if (fsElement is FSFile)
                    {
                        this.InternalDeleteFile(fsElement as FSFile);
                    }
                    else
                    {
                        // Non-file children produced by the listing methods are FSFolder
                        // instances, so this cast matches them.
                        this.InternalDeleteDir(fsElement as FSFolder);
                    }
                }

                // Once all children have been deleted remotely, the in-memory list is emptied to
                // match.
                folder.Childs.Clear();
            }

            // A folder counts as a bucket only when its Parent is set and equals RootPwd. A folder
            // with a null Parent takes the marker-object branch.
            if (folder.Parent != null && folder.Parent.Equals(this.RootPwd))
            {
                string bucketLocation = this.GetBucketLocation(folder.Name);
                AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

                DeleteBucketRequest deleteBucketRequest = new DeleteBucketRequest();
                deleteBucketRequest.BucketName = folder.Name;

                s3Client.DeleteBucket(deleteBucketRequest);
            }
            else
            {
                string bucketName = this.GetBucketName(folder);
                string bucketLocation = this.GetBucketLocation(bucketName);
                AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

                DeleteObjectRequest deleteObjectRequest = new DeleteObjectRequest();
                deleteObjectRequest.BucketName = bucketName;
                // GetPrefix adds the trailing "/", which matches the marker key written by
                // InternalCreateDirectory. For "/photos/2020" the deleted key is "2020/".
                deleteObjectRequest.Key = this.GetPrefix(folder);

                s3Client.DeleteObject(deleteObjectRequest);
            }
        }
        
        /// <summary>
        /// The key is everything after "/bucket/". "/photos/2020/a.jpg" deletes key "2020/a.jpg" in
        /// bucket "photos", using a client for that bucket's region.
        /// </summary>
        private void InternalDeleteFile(FSFile file)
        {
            string bucketName = this.GetBucketName(file);
            string bucketLocation = this.GetBucketLocation(bucketName);
            AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

            DeleteObjectRequest deleteObjectRequest = new DeleteObjectRequest();
            deleteObjectRequest.BucketName = bucketName;
            deleteObjectRequest.Key = this.GetKey(file);

            s3Client.DeleteObject(deleteObjectRequest);
        }
        
        /// <summary>
        /// Copies the object to its new name inside the same bucket and leaves the source in place;
        /// RenameFile deletes the source afterwards. If FolderPath is "/photos/2020/" and newName
        /// is "b.jpg", newKey is "/photos/2020/b.jpg" and the destination key is "2020/b.jpg".
        /// </summary>
        private void InternalRenameFile(FSFile file, string newName)
        {
            string newKey = file.FolderPath + newName;
            string bucketName = this.GetBucketName(file);
            string bucketLocation = this.GetBucketLocation(bucketName);
            AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

            CopyObjectRequest copyObjectRequest = new CopyObjectRequest();
            copyObjectRequest.SourceBucket = this.GetBucketName(file);
            copyObjectRequest.SourceKey = this.GetKey(file);
            copyObjectRequest.DestinationBucket = copyObjectRequest.SourceBucket;
            // Skips the leading separator, the bucket name and the separator after it, which is
            // bucket length plus 2 characters. With "photos" (6), cutting starts at index 8.
            copyObjectRequest.DestinationKey = newKey.Substring(copyObjectRequest.SourceBucket.Length + 2);

            s3Client.CopyObject(copyObjectRequest);
        }
        
        /// <summary>
        /// Recreates the folder under newFolder as a marker object and attaches it in memory, then
        /// reloads the source's direct children and moves each one into the new folder. Files are
        /// copied and subfolders are handled by recursion. Nothing is deleted here, so the source
        /// tree stays in S3 until the caller removes it (MoveDir with delete, or RenameDir).
        /// </summary>
        private void InternalMoveDir(FSDirectory folder, FSDirectory newFolder)
        {
            FSFolder newSubFolder = new FSFolder(folder as FSFolder);
            // The new path is the destination's FolderPath, the separator and the folder's own
            // name. For example, "/photos/archive" and "2020" give "/photos/archive/2020".
            newSubFolder.FullPath = newFolder.FolderPath + this.PathSeparator + newSubFolder.Name;
            // InternalCreateDirectory returns the object it was passed, so the cast yields
            // newSubFolder itself with default rights set.
            newSubFolder = this.InternalCreateDirectory(newSubFolder) as FSFolder;
            newSubFolder.Parent = newFolder;

            newFolder.AddChild(newSubFolder);

            // The children are reloaded from S3 so the move covers what is stored now, not only
            // what was listed earlier.
            this.InternalRetrieveChild(folder, false);

            foreach (FSElement fsElement in folder.Childs)
            {
                if (fsElement is FSFile)
                {
                    this.InternalMoveFile(fsElement as FSFile, newSubFolder, null);
                }
                else
                {
                    this.InternalMoveDir(fsElement as FSFolder, newSubFolder);
                }
            }
        }
        
        /// <summary>
        /// Copies one object into newFolder, optionally under a new name, and adds a matching
        /// FSFile to newFolder's children. The source is addressed through newSubFile's path, and
        /// the destination key is newFolder's prefix plus the chosen name. The region client comes
        /// from the source bucket and serves the copy even when the destination is another bucket.
        /// The source object is not deleted here.
        /// </summary>
        private void InternalMoveFile(FSFile file, FSDirectory newFolder, string newFileName)
        {
            FSFile newSubFile = new FSFile(file);
            // A null or empty newFileName keeps the original name.
            string fileName = String.IsNullOrEmpty(newFileName) ? file.Name : newFileName;
            newSubFile.Name = fileName;

            string bucketName = this.GetBucketName(newSubFile);
            string bucketLocation = this.GetBucketLocation(bucketName);
            AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

            CopyObjectRequest copyObjectRequest = new CopyObjectRequest();
            copyObjectRequest.SourceBucket = this.GetBucketName(newSubFile);
            copyObjectRequest.SourceKey = this.GetKey(newSubFile);
            copyObjectRequest.DestinationBucket = this.GetBucketName(newFolder);
            // With a subfolder destination "/photos/archive" and file "a.jpg", the key is
            // "archive/a.jpg". With a bucket destination "/photos", GetPrefix returns an empty
            // string, so the key is just "a.jpg".
            copyObjectRequest.DestinationKey = this.GetPrefix(newFolder) + newSubFile.Name;

            s3Client.CopyObject(copyObjectRequest);

            // The new FullPath is the destination bucket followed by the new key.
            newSubFile.FullPath = this.PathSeparator + copyObjectRequest.DestinationBucket + this.PathSeparator + copyObjectRequest.DestinationKey;
            // The copy is wired into the in-memory tree here, but the source FSFile remains in its
            // old parent's children.
            newSubFile.Parent = newFolder;

            newFolder.AddChild(newSubFile);

            // Writes the rights taken over from the source onto the new object, so the copy ends
            // up with the same grants. This needs S3Owner on the copy.
            this.InternalSetPermissions(newSubFile, newSubFile.Right.ToString());
        }
        
        /// <summary>
        /// Replaces the whole ACL of the element's object with grants derived from element.Right.
        /// For a bucket path GetKey gives an empty key. S3Owner is read unconditionally for the ACL
        /// owner, so it must be set (listed files and buckets have it). Grants exist only for flags
        /// that are set, so clearing every flag leaves an ACL with an owner and no grants.
        /// </summary>
        private void InternalSetPermissions(FSElement element, string mode)
        {
            string bucketName = this.GetBucketName(element);
            string bucketLocation = this.GetBucketLocation(bucketName);
            AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

            PutACLRequest putACLRequest = new PutACLRequest();
            putACLRequest.BucketName = bucketName;
            putACLRequest.Key = this.GetKey(element);

            S3AccessControlList accessControlList = new S3AccessControlList();
            // Owner read and write become two separate grants rather than FULL_CONTROL. SetupACL
            // accepts both forms when reading them back, so the round trip keeps the same flags.
            if (element.Right.OwnerCanRead)
            {
                S3Grantee ownerGrantee = new S3Grantee();
                ownerGrantee.CanonicalUser = element.S3Owner.Item1;
                ownerGrantee.DisplayName = element.S3Owner.Item2;

                accessControlList.AddGrant(ownerGrantee, S3Permission.READ);
            }
            if (element.Right.OwnerCanWrite)
            {
                S3Grantee ownerGrantee = new S3Grantee();
                ownerGrantee.CanonicalUser = element.S3Owner.Item1;
                ownerGrantee.DisplayName = element.S3Owner.Item2;

                accessControlList.AddGrant(ownerGrantee, S3Permission.WRITE);
            }
            // Group rights map to the predefined S3 AuthenticatedUsers global group, and SetupACL
            // matches the same URI string.
            if (element.Right.GroupCanRead)
            {
                S3Grantee group = new S3Grantee();
                group.URI = "http://acs.amazonaws.com/groups/global/AuthenticatedUsers";

                accessControlList.AddGrant(group, S3Permission.READ);

            }
            if (element.Right.GroupCanWrite)
            {
                S3Grantee group = new S3Grantee();
                group.URI = "http://acs.amazonaws.com/groups/global/AuthenticatedUsers";

                accessControlList.AddGrant(group, S3Permission.WRITE);

            }
            // The "All" rights map to the predefined S3 AllUsers global group, meaning anonymous
            // access, and SetupACL matches the same URI string.
            if (element.Right.AllCanRead)
            {
                S3Grantee group = new S3Grantee();
                group.URI = "http://acs.amazonaws.com/groups/global/AllUsers";

                accessControlList.AddGrant(group, S3Permission.READ);

            }
            if (element.Right.AllCanWrite)
            {
                S3Grantee group = new S3Grantee();
                group.URI = "http://acs.amazonaws.com/groups/global/AllUsers";

                accessControlList.AddGrant(group, S3Permission.WRITE);

            }

            // The owner recorded when the element was listed or created goes into the ACL, so
            // replacing the ACL does not change the object's owner.
            accessControlList.Owner = new Owner() { Id = element.S3Owner.Item1, DisplayName = element.S3Owner.Item2 };

            putACLRequest.AccessControlList = accessControlList;

            s3Client.PutACL(putACLRequest);
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        /// <param name="site">The site to connect to.</param>
        public override void Connect(FTP.Managers.Site site)
        {
            // Only logs the version of the AWS SDK assembly in use.
            var details = typeof(AmazonS3Client).Assembly.GetName();
            Transcript.WriteLine("Amazon S3 (" + details.Name + " " + details.Version.ToString() + ")");
            Transcript.WriteLine(string.Empty);

            // With no site the version line is still logged, but nothing is connected and
            // IsConnected stays false.
            if (site == null)
            {
                return;
            }

            this.ConnectionAvailable();

            try
            {
                this.Site = site;

                Transcript.WriteLine("Connecting to Amazon S3");

                // Login and Password are passed to the SDK as the access key id and the secret
                // key.
                this._amazonS3Client = this.PrepareConnection();

                Transcript.WriteLine("Connected to Amazon S3");

                // The root folder is created only on the first connect. When the site names no
                // start directory the bucket list is shown. Otherwise the path is walked one
                // segment at a time, falling back to the root when no segment matches.
                this.SetRootDirectory();
                if (string.IsNullOrEmpty(this.Site.RootDir))
                {
                    this.SetWorkingDirectory(this.RootPwd, true, true);
                }
                else
                {
                    this.SetWorkingDirectory(this.Site.RootDir, true);
                }

                // Reached only when the client was built and the first listing succeeded, so a
                // failed listing leaves the connector marked as not connected.
                this._connected = true;
            }
            catch(Exception ex)
            {
                // Known S3 error codes become specific connector exceptions in
                // HandleAmazonException.
                if(ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.Connect, null);
                }
                // An ArgumentNullException for the awsSecretAccessKey parameter, raised when the
                // client is built, is reported as an authentication failure, the same as a
                // rejected key.
                if (ex is ArgumentNullException && (ex as ArgumentNullException).ParamName == "awsSecretAccessKey")
                {
                    throw new AuthenticationException(string.Empty, this.Site, ex);
                }
                this.ThrowException(ex, ExceptionMethod.Connect);
            }
        }

        /// <summary>
        /// Opens a connection going through all necessary steps.
        /// </summary>
        /// <returns>A new connection.</returns>
        public AmazonS3Client PrepareConnection()
        {
            AmazonS3Client client = null;

            if (this.Configuration != null)
            {
                AmazonS3Config clientConfiguration = new AmazonS3Config();
                clientConfiguration.RegionEndpoint = RegionEndpoint.USEast1;

                // Proxy credentials, host and port come from Configuration unchanged; this code
                // does not check them for empty values.
                clientConfiguration.ProxyCredentials = new NetworkCredential(Configuration.ProxyUsername, Configuration.ProxyPassword);
                clientConfiguration.ProxyHost = Configuration.ProxyHost;
                clientConfiguration.ProxyPort = Configuration.ProxyPort;
                UseServiceUrl(clientConfiguration);

                client = new AmazonS3Client(this.Site.Login, this.Site.Password, clientConfiguration);
            }
            else if (ServiceUrl != null)
            {
                AmazonS3Config clientConfiguration = new AmazonS3Config();
                clientConfiguration.RegionEndpoint = RegionEndpoint.USEast1;
                UseServiceUrl(clientConfiguration);
                client = new AmazonS3Client(this.Site.Login, this.Site.Password, clientConfiguration);
            }
            else
            {
                client = new AmazonS3Client(this.Site.Login, this.Site.Password, RegionEndpoint.USEast1);
            }

            return client;
        }

        /// <summary>
        /// The address of an S3 service to use instead of Amazon's, from the application settings.
        /// </summary>
        public static string ServiceUrl = ConfigurationManager.AppSettings["S3.ServiceUrl"];

        /// <summary>
        /// Points a configuration at ServiceUrl, when set, with path-style bucket addresses. It is
        /// set after RegionEndpoint, which would clear it.
        /// </summary>
        private static void UseServiceUrl(AmazonS3Config configuration)
        {
            if (ServiceUrl != null)
            {
                configuration.ServiceURL = ServiceUrl;
                configuration.ForcePathStyle = true;
            }
        }

        /// <summary>
        /// Duplicates the current S3Connector.
        /// </summary>
        /// <returns></returns>
        public S3Connector Duplicate()
        {
            // The copy shares Site, UploadHeaders, RootPwd and the pooled-connection list, but
            // gets its own client built by this instance's PrepareConnection. _connected is not
            // copied, so IsConnected reads false on the duplicate.
            return new S3Connector()
            {
                Site = this.Site,
                _amazonS3Client = this.PrepareConnection(),
                UploadHeaders = this.UploadHeaders,
                RootPwd = this.RootPwd,
                _pooledConnections = this._pooledConnections,
            };
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        public override void Disconnect()
        {
            // Only the reference is dropped and the flag cleared; no request is made and pooled
            // connections are left as they are. Calls that need _amazonS3Client fail until Connect
            // runs again.
            this._amazonS3Client = null;
            this._connected = false;
            Transcript.WriteLine("Disconnected from Amazon S3");
        }

        /// <summary>
        /// Retrieves the buckets.
        /// </summary>
        private void RetrieveBuckets(FSElement element, bool recurse)
        {
            // Every bucket costs two extra requests, a location lookup and an ACL read through its
            // regional client, so listing the root scales with the number of buckets. Each
            // bucket's path is the root path plus its name, "/" and "photos" giving "/photos".
            ListBucketsResponse listBucketsResponse = this._amazonS3Client.ListBuckets();

            foreach (S3Bucket bucket in listBucketsResponse.Buckets)
            {
                string bucketLocation = this.GetBucketLocation(bucket.BucketName);
                AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

                FSFolder fsFolder = new FSFolder(bucket.BucketName, element.FullPath + bucket.BucketName);
                fsFolder.IsBucket = true;
                fsFolder.ModificationDate = bucket.CreationDate;
                fsFolder.Parent = element as FSFolder;

                GetACLRequest getACLRequest = new GetACLRequest();
                getACLRequest.BucketName = bucket.BucketName;

                GetACLResponse getACLResponse = s3Client.GetACL(getACLRequest);

                fsFolder.S3Owner = new Tuple<string, string>(getACLResponse.AccessControlList.Owner.Id, getACLResponse.AccessControlList.Owner.DisplayName);
                fsFolder.Right = this.SetupACL(getACLResponse.AccessControlList);

                // Buckets are logged with size "0" in the same column layout as the object
                // listing.
                Transcript.WriteLine(String.Format("bucket {0,19} {1,19} {2,10} {3,10} {4,20} {5}", this.GetReadPermission(fsFolder.Right), this.GetWritePermission(fsFolder.Right), fsFolder.S3Owner.Item2, "0", fsFolder.ModificationDate.ToString(), fsFolder.Name));

                (element as FSFolder).Childs.Add(fsFolder);

                // With recurse set, the whole bucket is listed as soon as it is added, so a
                // recursive root listing loads the entire account.
                if (recurse)
                {
                    if (fsFolder != null)
                    {
                        this.InternalRetrieveChild(fsFolder, true);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the objects stored inside a bucket and can recurse.
        /// </summary>
        private void RetrieveObjects(FSElement element, bool recurse)
        {
            // Lists one level under the element's prefix. With Delimiter "/", S3 returns direct
            // objects in S3Objects and rolls every deeper key into a CommonPrefixes entry, one per
            // immediate subfolder. Results are paged: each response's NextMarker starts the next
            // request, until a response is not truncated.
            string bucketName = this.GetBucketName(element);
            string key = this.GetPrefix(element); 
            string bucketLocation = this.GetBucketLocation(bucketName);
            AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

            ListObjectsRequest listObjectsRequest = new ListObjectsRequest();
            listObjectsRequest.BucketName = bucketName;
            listObjectsRequest.Prefix = key;
            listObjectsRequest.Delimiter = "/";

            ListObjectsResponse listObjectsResponse;

            do
            {
                listObjectsResponse = s3Client.ListObjects(listObjectsRequest);

                // Process response.
                foreach (string commonPrefix in listObjectsResponse.CommonPrefixes)
                {
                    FSElement fsElement = null;

                    // The prefix is cut off and the trailing "/" trimmed to get the folder name.
                    // With key "2020/", the common prefix "2020/jan/" yields "jan", whose path is
                    // the element's FolderPath followed by "/jan".
                    string objectKey = commonPrefix.Substring(key.Length).TrimEnd(new char[] { '/' });

                    fsElement = new FSFolder(objectKey, element.FolderPath + "/" + objectKey);
                    // Subfolders get default rights and no ACL request, because a prefix is not an
                    // object that carries an ACL. Their date is DateTime.MinValue and their size 0
                    // for the same reason.
                    fsElement.Right = new FSRight();

                    if (fsElement != null)
                    {
                        fsElement.ModificationDate = DateTime.MinValue;
                        fsElement.Size = 0;
                        string owner = fsElement.S3Owner != null ? fsElement.S3Owner.Item2 : string.Empty;

                        Transcript.WriteLine(String.Format("{0,6} {1,19} {2,19} {3,10} {4,10} {5,20} {6}", "folder", string.Empty, string.Empty, string.Empty, fsElement.Size, String.Empty, fsElement.Name));

                        fsElement.Parent = element as FSFolder;
                        (element as FSFolder).Childs.Add(fsElement);
                    }

                    // Recursion happens inside the page loop, so each subfolder is fully listed
                    // before the next prefix in this page is handled.
                    if (recurse && fsElement is FSDirectory)
                    {
                        this.InternalRetrieveChild(fsElement, true);
                    }
                }

                // Process response.
                foreach (S3Object entry in listObjectsResponse.S3Objects)
                {
                    FSElement fsElement = null;

                    // The prefix is removed from the full key. The folder's own marker, key
                    // "2020/" under prefix "2020/", leaves an empty name and is skipped below, so
                    // it never shows up as a file.
                    string objectKey = entry.Key.Substring(key.Length);

                    if (!String.IsNullOrEmpty(objectKey))
                    {
                        fsElement = new FSFile(objectKey, element.FolderPath + "/" + objectKey);
                        fsElement.Extension = Utils.GetExtension(fsElement.Name);

                        // One ACL request per object, through the bucket's regional client, fills
                        // the owner and rights. Listing a folder therefore costs one request per
                        // file on top of the listing pages.
                        GetACLRequest getACLRequest = new GetACLRequest();
                        getACLRequest.BucketName = bucketName;
                        getACLRequest.Key = key + objectKey;

                        GetACLResponse getACLResponse = s3Client.GetACL(getACLRequest);

                        fsElement.S3Owner = new Tuple<string, string>(getACLResponse.AccessControlList.Owner.Id, getACLResponse.AccessControlList.Owner.DisplayName);
                        fsElement.Right = this.SetupACL(getACLResponse.AccessControlList);
                    }

                    if (fsElement != null)
                    {
                        // The date and size come from the listing entry itself, not from a
                        // separate metadata request.
                        fsElement.ModificationDate = entry.LastModified;
                        fsElement.Size = entry.Size;

                        string owner = fsElement.S3Owner == null ? String.Empty : fsElement.S3Owner.Item2;
                        Transcript.WriteLine(String.Format("{0,6} {1,19} {2,19} {3,10} {4,10} {5,20} {6}", "file", this.GetReadPermission(fsElement.Right), this.GetWritePermission(fsElement.Right), owner, fsElement.Size, fsElement.ModificationDate.ToString(), fsElement.Name));

                        fsElement.Parent = element as FSFolder;
                        (element as FSFolder).Childs.Add(fsElement);
                    }
                    
                }

                // Carries the page position forward. The loop condition reads IsTruncated from
                // this same response.
                listObjectsRequest.Marker = listObjectsResponse.NextMarker;
            }
            while (listObjectsResponse.IsTruncated);
        }

        /// <summary>
        /// Implemented from Connector. Retrieves the parent folder of a bucket/folder/file.
        /// </summary>
        /// <param name="element">The element from which we want to retrieve the parent.</param>
        /// <param name="list">Should we list the content of the parent?</param>
        public override FSDirectory RetrieveParent(FSElement element, bool list = true)
        {
            // Works only on the path string: no S3 request is made and the list argument is not
            // read. "/photos/2020/a.jpg" gives folder "2020" at "/photos/2020". "/photos" gives an
            // empty prefix, which becomes "/", so the result is a new folder with an empty name at
            // "/". It is not the RootPwd instance, and its Parent is not set.
            FSDirectory parentDir = null;

            if (element.FullPath == this.PathSeparator)
            {
                return null;
            }

            try
            {
                // A path with no separator makes LastIndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException, which is turned into a null result below.
                string parentPath = element.FullPath.Substring(0, element.FullPath.LastIndexOf(this.PathSeparator));
                if (String.IsNullOrEmpty(parentPath))
                {
                    parentPath = this.PathSeparator;
                }
                parentDir = new FSFolder(parentPath.Substring(parentPath.LastIndexOf(this.PathSeparator) + 1), parentPath);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            return parentDir;
        }

        /// <summary>
        /// Retrieve the child elements of the current element.
        /// </summary>
        /// <param name="element">The current element from which to retrieve the child elements.</param>
        /// <param name="recurse">If true, recurse.</param>
        public override void RetrieveChilds(FSElement element, bool recurse, bool retry = true)
        {
            // The same handling pattern is used by every public operation: a WebException, direct
            // or as the inner exception, goes to HandleWebException, an AmazonS3Exception to
            // HandleAmazonException, and anything not thrown there reaches ThrowException.
            try
            {
                this.InternalRetrieveChild(element, recurse);
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.List, element);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.List, element);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.List, element);
                }

                this.ThrowException(ex, ExceptionMethod.List, element);
            }
        }

        /// <summary>
        /// Directly implemnted form Connector.
        /// </summary>
        public override void List()
        {
            Transcript.WriteLine(string.Format("Command: listing \"{0}\"", this.CurrentPWD.FullPath));

            // The listing methods append to Childs, so clearing first stops repeated listings from
            // doubling entries.
            this.CurrentPWD.Childs.Clear();

            this.RetrieveChilds(this.CurrentPWD, false);
        }

        /// <summary>
        /// Resolves a "/"-separated path one segment at a time, starting from CurrentPWD rather
        /// than the root. It lists the current folder and, on a matching child name, either enters
        /// it (last segment) or makes it current and resolves the rest recursively. found starts
        /// true and is cleared on any match; when no segment matched, the working directory falls
        /// back to RootPwd. An empty path or "/" has no segments and so lands on the root.
        /// </summary>
        protected override void SetWorkingDirectory(string newDirectory, bool retry = true)
        {
            bool found = true;

            // RemoveEmptyEntries drops the empty pieces made by leading, trailing or doubled
            // slashes, so "/photos//2020/" becomes ["photos", "2020"].
            string[] elements = newDirectory.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            // The current folder is listed first so that ChildsFolders holds the names to match
            // against.
            this.RetrieveChilds(this.CurrentPWD, false);

            for (int i = 0; i < elements.Length; i++)
            {
                string currentElement = elements[i];
                foreach (FSFolder folder in this.CurrentPWD.ChildsFolders)
                {
                    if (folder.Name == currentElement)
                    {
                        found = false;
                        if (i == elements.Length - 1)
                        {
                            this.SetWorkingDirectory(folder);
                        }
                        else
                        {
                            this.CurrentPWD = folder;
                            // After descending one level, the segments that follow are resolved
                            // again from the new current directory.
                            this.SetWorkingDirectory(string.Join("/", elements.Skip(i + 1)));
                        }
                    }
                }
            }

            // Only a path where no segment matched anything reaches this branch.
            if (found)
            {
                this.SetWorkingDirectory(this.RootPwd);
            }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        /// <param name="folder"></param>
        public override void SetWorkingDirectory(FSDirectory folder, bool retry = true, bool reListContent = true)
        {
            // Sets the folder as current and, unless reListContent is false, replaces its children
            // with a fresh listing from S3.
            Transcript.WriteLine(string.Format("Command: change directory \"{0}\"", folder.FullPath));
            this.CurrentPWD = folder;

            if (reListContent)
            {
                this.CurrentPWD.Childs.Clear();

                this.List();
            }
        }

        public override FSDirectory GetWorkingDirectory()
        {
            return this.CurrentPWD;
        }

        /// <summary>
        /// Implemented from Connector.
        /// </summary>
        public override FSDirectory GetRootDirectory()
        {
            return this.RootPwd;
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        /// <param name="folder"></param>
        public override void CreateDir(FSDirectory folder, bool retry = true)
        {
            // Whether a bucket or a folder is created depends on CurrentPWD, not on the folder's
            // own path, so the folder must belong to the current directory. Bucket names are
            // checked for emptiness and then against the SDK's AmazonS3Util.ValidateV2Bucket rules
            // before any request is made.
            if(this.CurrentPWD.Equals(this.RootPwd))
            {
                Transcript.WriteLine(string.Format("Command: create bucket \"{0}\"", folder.FullPath));

                if(string.IsNullOrEmpty(folder.Name))
                {
                    throw new InvalidBucketNameException("Invalid bucket name", this.Site, folder, folder.Name);
                }
                else if(!AmazonS3Util.ValidateV2Bucket(folder.Name))
                {
                    throw new InvalidBucketNameException("Invalid bucket name", this.Site, folder, folder.Name);
                }

                // The duplicate check looks only at the folders already listed in memory. A bucket
                // name taken elsewhere is caught by S3 instead and arrives as BucketAlreadyExists,
                // which HandleAmazonException turns into BucketAlreadyExistsException.
                foreach (FSElement element in this.CurrentPWD.ChildsFolders)
                {
                    if ((element as FSDirectory).Name == folder.Name)
                    {
                        throw new FileAlreadyExistsException("File Exists", this.Site, folder);
                    }
                }

                try
                {
                    // The returned folder is the same instance with owner and rights filled in. It
                    // is not added to CurrentPWD's children here.
                    folder = this.InternalCreateBucket(folder);
                }
                catch (Exception ex)
                {
                    if (ex is WebException)
                    {
                        this.HandleWebException(ex as WebException, ExceptionMethod.CreateDirectory, folder);
                    }
                    else if (ex.InnerException is WebException)
                    {
                        this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.CreateDirectory, folder);
                    }
                    else if (ex is AmazonS3Exception)
                    {
                        this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.CreateDirectory, folder);
                    }

                    this.ThrowException(ex, ExceptionMethod.CreateDirectory, folder);
                }
            }
            else
            {
                Transcript.WriteLine(string.Format("Command: create directory \"{0}\"", folder.FullPath));
                // A "/" inside the name would create extra levels under the "/" delimiter listing,
                // so it is rejected along with empty names.
                if (folder.Name.Contains("/") || String.IsNullOrEmpty(folder.Name))
                {
                    throw new InvalidFolderNameException("Invalid folder name", this.Site, folder, folder.Name); 
                }

                foreach (FSElement element in this.CurrentPWD.ChildsFolders)
                {
                    if ((element as FSDirectory).Name == folder.Name)
                    {
                        throw new FileAlreadyExistsException("File Exists", this.Site, folder);
                    }
                }

                try
                {
                    // The folder is written to S3 but not added to CurrentPWD's children here,
                    // unlike CreateFile.
                    folder = this.InternalCreateDirectory(folder);
                }
                catch (Exception ex)
                {
                    if (ex is WebException)
                    {
                        this.HandleWebException(ex as WebException, ExceptionMethod.CreateDirectory, folder);
                    }
                    else if (ex.InnerException is WebException)
                    {
                        this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.CreateDirectory, folder);
                    }
                    else if (ex is AmazonS3Exception)
                    {
                        this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.CreateDirectory, folder);
                    }

                    this.ThrowException(ex, ExceptionMethod.CreateDirectory, folder);
                }
            }
        }

        /// <summary>
        /// Creates an empty object at the file's key and adds the file to CurrentPWD with default
        /// rights. No ACL is read, so S3Owner is not set by this method. The duplicate check covers
        /// only files already listed in the current directory.
        /// </summary>
        public override void CreateFile(FSFile file, bool retry = true)
        {
            Transcript.WriteLine(string.Format("Command: create file \"{0}\"", file.FullPath));

            if (file.Name.Contains("/"))
            {
                throw new InvalidFolderNameException("Invalid file name", this.Site, file, file.Name);
            }
            foreach (FSElement element in this.CurrentPWD.Childs)
            {
                if (element is FSFile && element.Name == file.Name)
                {
                    throw new FileAlreadyExistsException("File Exists", this.Site, file);
                }
            }

            try
            {
                string bucketName = this.GetBucketName(file);
                AmazonS3Client s3Client = this.GetS3Client(this.GetBucketLocation(bucketName));
                PutObjectRequest putObjectRequest = new PutObjectRequest();
                putObjectRequest.BucketName = bucketName;
                putObjectRequest.Key = this.GetKey(file);
                putObjectRequest.ContentBody = string.Empty;
                s3Client.PutObject(putObjectRequest);

                file.Right = new FSRight();
                file.Parent = this.CurrentPWD;
                this.CurrentPWD.AddChild(file);
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.CreateFile, file);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.CreateFile, file);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.CreateFile, file);
                }

                this.ThrowException(ex, ExceptionMethod.CreateFile, file);
            }
        }

        public override void ExecuteCommand(string command)
        {
            // Always throws; this connector runs no raw commands.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deletes the folder or bucket with all of its content, then detaches it from its
        /// in-memory parent when removeFromParent is set. That step needs folder.Parent to be
        /// non-null, otherwise the exception raised there goes through the handlers below.
        /// </summary>
        public void DeleteDir(FSDirectory folder, bool removeFromParent, bool retry = true)
        {
            try
            {
                if (folder.Parent != null && folder.Parent.Equals(this.RootPwd))
                {
                    Transcript.WriteLine(string.Format("Command: delete bucket \"{0}\"", folder.FullPath));
                }
                else
                {
                    Transcript.WriteLine(string.Format("Command: delete directory \"{0}\"", folder.FullPath));
                }
                this.InternalDeleteDir(folder);

                if (removeFromParent)
                {
                    folder.Parent.RemoveChild(folder);
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.DeleteDirectory, folder);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.DeleteDirectory, folder);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.DeleteDirectory, folder);
                }

                this.ThrowException(ex, ExceptionMethod.DeleteDirectory, folder);
            }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        /// <param name="folder"></param>
        public override void DeleteDir(FSDirectory folder, bool retry = true)
        {
            // The base-class overload always removes the deleted folder from its parent node as
            // well.
            this.DeleteDir(folder, true, retry);
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        /// <param name="file"></param>
        public void DeleteFile(FSFile file, bool removeFromParent, bool retry = true)
        {
            // Deletes one object, then detaches the file from its parent node when
            // removeFromParent is set, which needs file.Parent to be non-null.
            try
            {
                Transcript.WriteLine(string.Format("Command: delete file \"{0}\"", file.FullPath));

                this.InternalDeleteFile(file);

                if (removeFromParent)
                {
                    file.Parent.RemoveChild(file);
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.DeleteFile, file);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.DeleteFile, file);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.DeleteFile, file);
                }

                this.ThrowException(ex, ExceptionMethod.DeleteFile, file);
            }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        /// <param name="file"></param>
        public override void DeleteFile(FSFile file, bool retry = true)
        {
            // The base-class overload always removes the deleted file from its parent node as
            // well.
            this.DeleteFile(file, true, retry);
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        public override void RenameDir(FSDirectory folder, string newName, bool retry = true)
        {
            // Renames by copying: it creates a new bucket or folder marker next to the old one,
            // moves every child into it, then deletes the old tree. The folder must be a child of
            // CurrentPWD, since the new path and the duplicate check both come from it. Nothing is
            // rolled back, so a failure part way leaves the copies already made alongside whatever
            // has not been deleted. The old node stays in CurrentPWD's children.
            if (folder.Name == newName)
            {
                return;
            }

            foreach (FSElement element in this.CurrentPWD.ChildsFolders)
            {
                if ((element as FSDirectory).Name == newName)
                {
                    throw new FileAlreadyExistsException("File Exists", this.Site, folder);
                }
            }

            try
            {
                FSFolder newFolder = new FSFolder(folder as FSFolder);
                newFolder.Name = newName;

                if (this.CurrentPWD.Equals(this.RootPwd))
                {
                    // At the root, FolderPath is followed directly by the name; below it, a
                    // separator goes in between. For example, "/photos" and "pics" give
                    // "/photos/pics".
                    newFolder.FullPath = this.CurrentPWD.FolderPath + newName;
                }
                else
                {
                    newFolder.FullPath = this.CurrentPWD.FolderPath + this.PathSeparator + newName;
                }

                Transcript.WriteLine(string.Format("Command: rename folder \"{0}\" \"{1}\"", folder.FullPath, newFolder.FullPath));

                newFolder.Parent = this.CurrentPWD;

                if (this.CurrentPWD.Equals(this.RootPwd))
                {
                    // Renaming a bucket creates a whole new bucket. The objects are copied into it
                    // and the old bucket is deleted only after the copy.
                    newFolder = this.InternalCreateBucket(newFolder) as FSFolder;
                }
                else
                {
                    newFolder = this.InternalCreateDirectory(newFolder) as FSFolder;
                }

                this.CurrentPWD.AddChild(newFolder);

                this.InternalRetrieveChild(folder, false);

                foreach (FSElement fsElement in folder.Childs)
                {
                    if (fsElement is FSFile)
                    {
                        this.InternalMoveFile(fsElement as FSFile, newFolder, null);
                    }
                    else
                    {
                        this.InternalMoveDir(fsElement as FSFolder, newFolder);
                    }
                }

                // InternalDeleteDir reloads the old folder from S3 and empties it before removing
                // it, so the originals of every moved object are deleted here.
                this.InternalDeleteDir(folder);
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.RenameDirectory, folder);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.RenameDirectory, folder);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.RenameDirectory, folder);
                }

                this.ThrowException(ex, ExceptionMethod.RenameDirectory, folder);
            }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        public override void RenameFile(FSFile file, string newName, bool retry = true)
        {
            // Renames with copy, delete and update in that order. The delete must use the old
            // path, so FullPath changes only afterwards, and permissions are written last so they
            // land on the new key. The file must be in CurrentPWD, where duplicate names are
            // checked, and it must carry S3Owner for the permissions step.
            if (file.Name == newName)
            {
                return;
            }

            if (newName.Contains("/"))
            {
                throw new InvalidFolderNameException("Invalid file name", this.Site, file, newName); 
            }

            foreach (FSElement el in this.CurrentPWD.Childs)
            {
                if (el is FSFile && el.Name == newName)
                {
                    throw new FileAlreadyExistsException("File Exists", this.Site, file);
                }
            }

            try
            {
                // This is the full path, not an S3 key. It is logged and becomes the file's new
                // FullPath.
                string newKey = file.FolderPath + newName;

                Transcript.WriteLine(string.Format("Command: rename file \"{0}\" \"{1}\"", file.FullPath, newKey));

                this.InternalRenameFile(file, newName);

                this.InternalDeleteFile(file);

                file.FullPath = newKey;
                file.Name = newName;
                file.Extension = Utils.GetExtension(file.Name);

                this.InternalSetPermissions(file, file.Right.ToString());
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.RenameFile, file);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.RenameFile, file);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.RenameFile, file);
                }

                this.ThrowException(ex, ExceptionMethod.RenameFile, file);
            }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        public override void MoveDir(FSDirectory folder, FSDirectory newFolder, bool delete = true, bool sameDrive = true, bool retry = true)
        {
            // Builds the target path only to detect a move onto itself. The "//" replacement
            // handles a destination whose FolderPath already ends in the separator, such as the
            // root "/" with "x", which gives "//x" and then "/x".
            string newKey = newFolder.FolderPath + this.PathSeparator + folder.Name;
            newKey = newKey.Replace("//", "/");

            if (folder.FullPath == newKey)
            {
                return;
            }

            try
            {
                Transcript.WriteLine(string.Format("Command: move directory \"{0}\" \"{1}\"", folder.FullPath, newKey));

                this.InternalMoveDir(folder, newFolder);

                // With delete false the source tree stays in place and the operation amounts to a
                // copy.
                if (delete)
                {
                    this.InternalDeleteDir(folder);
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.MoveDirectory, folder);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.MoveDirectory, folder);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.MoveDirectory, folder);
                }

                this.ThrowException(ex, ExceptionMethod.MoveDirectory, folder);
            }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        public override void MoveFile(FSFile file, FSDirectory newFolder, bool delete = true, string newFileName = null, bool retry = true)
        {
            // With a null or empty newFileName the file keeps its name. "/photos/archive" and
            // "a.jpg" give target "/photos/archive/a.jpg", and a matching source path makes the
            // call a no-op.
            string fileName = String.IsNullOrEmpty(newFileName) ? file.Name : newFileName;
            string newKey = newFolder.FolderPath + this.PathSeparator + fileName;
            newKey = newKey.Replace("//", "/");

            if (file.FullPath == newKey)
            {
                return;
            }

            Transcript.WriteLine(string.Format("Command: move file \"{0}\" \"{1}\"", file.FullPath, newKey));

            try
            {
                this.InternalMoveFile(file, newFolder, newFileName);

                // With delete false the source object stays and the operation amounts to a copy.
                // The source FSFile is not removed from its parent node in either case.
                if (delete)
                {
                    this.InternalDeleteFile(file);
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.MoveFile, file);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.MoveFile, file);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.MoveFile, file);
                }

                this.ThrowException(ex, ExceptionMethod.MoveFile, file);
            }
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        public override void SetPermissions(FSElement element, string mode, bool retry = true)
        {
            // Folders below a bucket are left unchanged and produce no log line; only files and
            // buckets get an ACL. For a folder, Parent must be set for this test.
            if (element is FSFolder && !element.Parent.Equals(this.RootPwd))
            {
                return;
            }

            string read = string.Empty;
            string write = string.Empty;

            // The checks run from narrowest to broadest and each one overwrites the previous, so
            // the broadest granted level is logged. Owner plus AllCanRead logs read as "All
            // users".
            if (element.Right.OwnerCanRead)
            {
                read = "Owner";
            }
            if (element.Right.OwnerCanWrite)
            {
                write = "Owner";
            }
            if (element.Right.GroupCanRead)
            {
                read = "Authenticated users";
            }
            if (element.Right.GroupCanWrite)
            {
                write = "Authenticated users";
            }
            if (element.Right.AllCanRead)
            {
                read = "All users";
            }
            if (element.Right.AllCanWrite)
            {
                write = "All users";
            }

            try
            {
                Transcript.WriteLine(string.Format("Command: set read permission to \"{0}\" and write permission to \"{1}\" for \"{2}\"", read, write, element.FullPath));

                this.InternalSetPermissions(element, mode);
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    this.HandleWebException(ex as WebException, ExceptionMethod.SetPermissions, element);
                }
                else if (ex.InnerException is WebException)
                {
                    this.HandleWebException(ex.InnerException as WebException, ExceptionMethod.SetPermissions, element);
                }
                else if (ex is AmazonS3Exception)
                {
                    this.HandleAmazonException(ex as AmazonS3Exception, ExceptionMethod.SetPermissions, element);
                }

                this.ThrowException(ex, ExceptionMethod.SetPermissions, element);
            }
        }

        /// <summary>
        /// Builds a new client on every call, with the proxy settings when Configuration is set and
        /// with the region that matches the bucket location. A null or empty location keeps
        /// USEast1. ServiceUrl, when configured, is applied after the region and takes its place.
        /// </summary>
        public AmazonS3Client GetS3Client(string bucketLocation)
        {
            AmazonS3Config configuration = new AmazonS3Config();
            if (this.Configuration != null)
            {
                configuration.ProxyCredentials = new NetworkCredential(this.Configuration.ProxyUsername, this.Configuration.ProxyPassword);
                configuration.ProxyHost = this.Configuration.ProxyHost;
                configuration.ProxyPort = this.Configuration.ProxyPort;
            }

            RegionEndpoint endPoint = RegionEndpoint.USEast1;

            // The bucket location is compared with each region's system name. The legacy "EU"
            // location is eu-west-1, any other unlisted region is found by its system name, and
            // the empty location returned for US Standard buckets stays USEast1.
            if (bucketLocation == RegionEndpoint.APNortheast1.SystemName)
            {
                endPoint = RegionEndpoint.APNortheast1;
            }
            else if (bucketLocation == RegionEndpoint.APNortheast2.SystemName)
            {
                endPoint = RegionEndpoint.APNortheast2;
            }
            else if (bucketLocation == RegionEndpoint.APSoutheast1.SystemName)
            {
                endPoint = RegionEndpoint.APSoutheast1;
            }
            else if (bucketLocation == RegionEndpoint.APSoutheast2.SystemName)
            {
                endPoint = RegionEndpoint.APSoutheast2;
            }
            else if (bucketLocation == RegionEndpoint.CNNorth1.SystemName)
            {
                endPoint = RegionEndpoint.CNNorth1;
            }
            else if (bucketLocation == RegionEndpoint.EUCentral1.SystemName)
            {
                endPoint = RegionEndpoint.EUCentral1;
            }
            else if (bucketLocation == RegionEndpoint.EUWest1.SystemName)
            {
                endPoint = RegionEndpoint.EUWest1;
            }
            else if (bucketLocation == RegionEndpoint.SAEast1.SystemName)
            {
                endPoint = RegionEndpoint.SAEast1;
            }
            else if (bucketLocation == RegionEndpoint.USEast1.SystemName)
            {
                endPoint = RegionEndpoint.USEast1;
            }
            else if (bucketLocation == RegionEndpoint.USGovCloudWest1.SystemName)
            {
                endPoint = RegionEndpoint.USGovCloudWest1;
            }
            else if (bucketLocation == RegionEndpoint.USWest1.SystemName)
            {
                endPoint = RegionEndpoint.USWest1;
            }
            else if (bucketLocation == RegionEndpoint.USWest2.SystemName)
            {
                endPoint = RegionEndpoint.USWest2;
            }
            else if (bucketLocation == "EU")
            {
                endPoint = RegionEndpoint.EUWest1;
            }
            else if (!string.IsNullOrEmpty(bucketLocation))
            {
                endPoint = RegionEndpoint.GetBySystemName(bucketLocation);
            }

            configuration.RegionEndpoint = endPoint;
            UseServiceUrl(configuration);

            // Uses the same site credentials as the main client; only the region and proxy
            // settings differ.
            AmazonS3Client s3Client = new AmazonS3Client(this.Site.Login, this.Site.Password, configuration);

            return s3Client;
        }

        public override FSElement GetLinkTarget(FSElement element)
        {
            // Always null: no element in this tree is a link.
            return null;
        }

        /// <summary>
        /// Directly implemented from Connector.
        /// </summary>
        /// <param name="folder">The directory to test.</param>
        public override bool DirectoryExists(FSDirectory folder)
        {
            // A path that is exactly "/bucket" is checked as a bucket through the main client.
            // Deeper paths are checked by fetching the folder's marker object "key/". A folder
            // that exists only because deeper keys share its prefix has no marker, so it reports
            // false. Any S3 error, NoSuchKey or not, gives false; other exception types pass
            // through.
            string bucketName = this.GetBucketName(folder);

            if (this.PathSeparator + bucketName == folder.FullPath)
            {
                return AmazonS3Util.DoesS3BucketExist(this._amazonS3Client, bucketName);
            }
            //Sub-folder
            else
            {
                try
                {
                    string bucketLocation = this.GetBucketLocation(bucketName);
                    AmazonS3Client s3Client = this.GetS3Client(bucketLocation);

                    GetObjectRequest getObjectRequest = new GetObjectRequest();
                    getObjectRequest.BucketName = this.GetBucketName(folder);
                    getObjectRequest.Key = this.GetKey(folder) + this.PathSeparator;

                    GetObjectResponse getObjectResponse = s3Client.GetObject(getObjectRequest);

                    return true;
                }
                catch (AmazonS3Exception ex)
                {
                    if (ex.ErrorCode.Equals("NoSuchKey"))
                    {
                        return false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// One request through the main client on every call, which most object operations make
        /// first. It needs Connect to have run, because _amazonS3Client is null otherwise.
        /// </summary>
        public string GetBucketLocation(string bucketName)
        {
            GetBucketLocationRequest getBucketLocationRequest = new GetBucketLocationRequest();
            getBucketLocationRequest.BucketName = bucketName;

            GetBucketLocationResponse getBucketLocationResponse = this._amazonS3Client.GetBucketLocation(getBucketLocationRequest);

            return getBucketLocationResponse.Location;
        }

        /// <summary>
        /// Takes the second piece of the path split on '/'. "/photos/2020/a.jpg" splits into "",
        /// "photos", "2020" and "a.jpg", giving "photos". The root "/" gives an empty name, and a
        /// path without any '/' throws IndexOutOfRangeException.
        /// </summary>
        public string GetBucketName(FSElement element)
        {
            return element.FullPath.Split(new char[] { '/' })[1];
        }

        /// <summary>
        /// Returns the folder's key with a trailing "/" for use as a listing prefix or marker key,
        /// or an empty string for a bucket itself. "/photos/2020" gives "2020/", and "/photos"
        /// gives an empty string.
        /// </summary>
        public string GetPrefix(FSElement element)
        {
            string bucketName = this.GetBucketName(element);

            // This substring is whatever follows "/bucket". For "/photos" it starts at index 7
            // with length 7 - 6 - 1 = 0, so it is empty.
            if (string.IsNullOrEmpty(element.FullPath.Substring(bucketName.Length + 1, element.FullPath.Length - bucketName.Length - 1)))
            {
                return string.Empty;
            }

            return element.FullPath.Substring(bucketName.Length + 2) + "/";
        }

        /// <summary>
        /// Returns the object key, meaning everything after "/bucket/", or an empty string for a
        /// bucket path. "/photos/2020/a.jpg" gives "2020/a.jpg".
        /// </summary>
        public string GetKey(FSElement element)
        {
            string bucketName = this.GetBucketName(element);

            if (string.IsNullOrEmpty(element.FullPath.Substring(bucketName.Length + 1, element.FullPath.Length - bucketName.Length - 1)))
            {
                return string.Empty;
            }

            return element.FullPath.Substring(bucketName.Length + 2);
        }

        /// <summary>
        /// Sets the root dir if needed.
        /// </summary>
        private void SetRootDirectory()
        {
            // Runs only on the first connect. On a reconnect the existing root and current
            // directory are kept, so the directory set up in Connect is resolved from wherever
            // CurrentPWD was.
            if (this.RootPwd == null)
            {
                FSFolder rootFolder = new FSFolder(string.Empty, "/");

                this.RootPwd = rootFolder;
                this.CurrentPWD = this.RootPwd;
            }
        }

        /// <summary>
        /// Later checks overwrite earlier ones, so the broadest read level wins. Owner plus
        /// authenticated users gives "Authenticated users", and no read flag gives an empty string.
        /// The result is only used for log lines.
        /// </summary>
        private string GetReadPermission(FSRight right)
        {
            string result = string.Empty;

            if (right.OwnerCanRead)
            {
                result = "Owner";
            }
            if (right.GroupCanRead)
            {
                result = "Authenticated users";
            }
            if (right.AllCanRead)
            {
                result = "All users";
            }

            return result;
        }

        /// <summary>
        /// Same precedence as GetReadPermission, applied to the write flags.
        /// </summary>
        private string GetWritePermission(FSRight right)
        {
            string result = string.Empty;

            if (right.OwnerCanWrite)
            {
                result = "Owner";
            }
            if (right.GroupCanWrite)
            {
                result = "Authenticated users";
            }
            if (right.AllCanWrite)
            {
                result = "All users";
            }

            return result;
        }

        /// <summary>
        /// Turns an S3 ACL into FSRight flags. Grants to the owner's canonical id set the Owner
        /// flags, and grants to the AuthenticatedUsers and AllUsers group URIs set the Group and
        /// All flags. FULL_CONTROL sets both read and write. Other permissions and grants to any
        /// other user are ignored. This is the reverse of InternalSetPermissions.
        /// </summary>
        private FSRight SetupACL(S3AccessControlList accessControlList)
        {
            FSRight result = new FSRight();
            foreach (S3Grant grant in accessControlList.Grants)
            {
                if (grant.Grantee.CanonicalUser == accessControlList.Owner.Id)
                {
                    if (grant.Permission == S3Permission.FULL_CONTROL)
                    {
                        result.OwnerCanRead = true;
                        result.OwnerCanWrite = true;
                    }
                    else
                    {
                        if (grant.Permission == S3Permission.READ)
                        {
                            result.OwnerCanRead = true;
                        }
                        if (grant.Permission == S3Permission.WRITE)
                        {
                            result.OwnerCanWrite = true;
                        }
                    }
                }

                if (grant.Grantee.URI == "http://acs.amazonaws.com/groups/global/AuthenticatedUsers")
                {
                    if (grant.Permission == S3Permission.FULL_CONTROL)
                    {
                        result.GroupCanRead = true;
                        result.GroupCanWrite = true;
                    }
                    else
                    {
                        if (grant.Permission == S3Permission.READ)
                        {
                            result.GroupCanRead = true;
                        }
                        if (grant.Permission == S3Permission.WRITE)
                        {
                            result.GroupCanWrite = true;
                        }
                    }
                }

                if (grant.Grantee.URI == "http://acs.amazonaws.com/groups/global/AllUsers")
                {
                    if (grant.Permission == S3Permission.FULL_CONTROL)
                    {
                        result.AllCanRead = true;
                        result.AllCanWrite = true;
                    }
                    else
                    {
                        if (grant.Permission == S3Permission.READ)
                        {
                            result.AllCanRead = true;
                        }
                        if (grant.Permission == S3Permission.WRITE)
                        {
                            result.AllCanWrite = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only connection and name-resolution failures become UnreachableHostException; every
        /// other web error goes to the general ThrowException path with the operation and element.
        /// </summary>
        private void HandleWebException(WebException ex, ExceptionMethod method, FSElement element)
        {
            if (ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.NameResolutionFailure)
            {
                throw new UnreachableHostException("Host cannot be found", this.Site, ex);
            }

            this.ThrowException(ex, method, element);
        }

        /// <summary>
        /// Maps S3 error codes to connector exceptions: an existing bucket, authentication failures
        /// (bad signature or unknown key id), an account not signed up, and clock skew, which is
        /// reported as an unreachable host. Any other code reaches ThrowException.
        /// </summary>
        private void HandleAmazonException(AmazonS3Exception ex, ExceptionMethod method, FSElement element)
        {
            if (ex.ErrorCode == "BucketAlreadyExists")
            {
                throw new Connectors.Exceptions.BucketAlreadyExistsException("File Exists", this.Site, element, ex);
            }
            if (ex.ErrorCode == "SignatureDoesNotMatch")
            {
                throw new AuthenticationException("Cannot authenticate user", this.Site, ex);
            }
            if (ex.ErrorCode == "InvalidAccessKeyId")
            {
                throw new AuthenticationException("Cannot authenticate user", this.Site, ex);
            }
            if (ex.ErrorCode == "NotSignedUp")
            {
                throw new NotSignedUpException("Not signed up", this.Site, ex);
            }
            if (ex.ErrorCode == "RequestTimeTooSkewed")
            {
                throw new UnreachableHostException("Cannot connect to host", this.Site, ex);
            }

            this.ThrowException(ex, method, element);
        }

        /// <summary>
        /// Prepares the download.
        /// </summary>
        public override Transfer PrepareSend(FSElement path)
        {
            return new S3Transfer(this, path, TransferType.Download);
        }

        /// <summary>
        /// Prepares the upload.
        /// </summary>
        public override Transfer PrepareReceive(FSElement path)
        {
            return new S3Transfer(this, path, TransferType.Upload);
        }

        /// <summary>
        /// Closes the transfer.
        /// </summary>
        public override void EndSend(Transfer transfer)
        {
            transfer.Close();
        }
        /// <summary>
        /// Closes the transfer.
        /// </summary>
        public override void EndReceive(Transfer transfer)
        {
            transfer.Close();
        }

        /// <summary>
        /// Hands out an idle pooled connection, marking it in use, and blocks until one is free.
        /// Each call adds a new connection while the list holds fewer than four, even if an idle
        /// one already exists. Callers must give the connection back through
        /// ReleasePooledConnection, otherwise later callers keep waiting.
        /// </summary>
        public override PooledConnection GetPooledConnection()
        {
            PooledS3Connection conn;

            // Verify an available cnx already exists
            lock (_lock)
            {
                if (_pooledConnections == null)
                {
                    _pooledConnections = new List<PooledS3Connection>();
                }

                // Creation happens while _lock is held, so other threads wait for it.
                if (_pooledConnections.Count < 4)
                {
                    PooledS3Connection ftpC = null;
                    try
                    {
                        // If the constructor throws InvalidOperationException, the entry is never
                        // added. The error is ignored when other connections exist, so the caller
                        // waits for one of those instead.
                        ftpC = new PooledS3Connection(this);
                        _pooledConnections.Add(ftpC);
                    }
                    catch (InvalidOperationException ioex)
                    {
                        // The failed connection is never added to the list. The error is passed on
                        // when no host has been selected yet or when no other connection can be
                        // waited for.
                        if (_pooledConnections.Count == 0 || (ioex.Message != null && ioex.Message == "Server string is null or empty."))
                        {
                            throw;
                        }
                    }
                }
            }

            // Search for a free pooled connection
            conn = null;
            // Polls every 100 ms, taking the lock only for the search, so releases from other
            // threads can get in between checks. With no connection ever released the loop does
            // not end.
            while (conn == null)
            {
                lock (_lock)
                {
                    // Search for a free cnx
                    conn = _pooledConnections.FirstOrDefault(c => !c.IsInUse);
                    if (conn != null)
                    {
                        conn.IsInUse = true;
                    }
                }
                if (conn == null)
                {
                    // If no free cnx, wait.
                    Thread.Sleep(100);
                }
            }

            // The caller's current headers are copied at hand-out, so a reused connection does not
            // keep headers from an earlier use.
            conn.Connector.UploadHeaders = this.UploadHeaders;
            return conn;
        }

        /// <summary>
        /// Looks the connection up by reference and frees it. A connection that is not in this pool
        /// is ignored.
        /// </summary>
        public override void ReleasePooledConnection(PooledConnection connection)
        {
            PooledS3Connection ftpC = null;

            lock (_lock)
            {
                ftpC = _pooledConnections.FirstOrDefault(c => c == connection);
                if (ftpC != null)
                {
                    ftpC.IsInUse = false;
                }
            }
        }

        /// <summary>
        /// Disconnects and removes up to connectionsToReleaseCount idle connections. It takes a
        /// snapshot of idle entries under the lock, picks the first ones, then under the lock again
        /// drops any that have since been taken into use before disconnecting the rest. With three
        /// idle and a count of 1, only the first idle entry goes. A count of zero or less removes
        /// nothing.
        /// </summary>
        public override void DisconnectPooledConnection(int connectionsToReleaseCount = 1)
        {
            IEnumerable<PooledS3Connection> availablePooledConnections = null;
            lock (_lock)
            {
                if (_pooledConnections != null)
                {
                    // The filtered list is copied under this lock; entries taken into use since
                    // then are dropped again below before disconnecting.
                    availablePooledConnections = _pooledConnections.Where(c => !c.IsInUse).ToList();
                }
            }

            // No pooled connections
            if (availablePooledConnections == null || availablePooledConnections.Count() == 0)
            {
                return;
            }

            int max = Math.Max(connectionsToReleaseCount, availablePooledConnections.Count());
            List<PooledS3Connection> result = availablePooledConnections.Take(connectionsToReleaseCount).ToList();
            lock (_lock)
            {
                result.RemoveAll(c => c.IsInUse);
                result.ForEach(conn => conn.Connector.Disconnect());
                // Walks backwards so that RemoveAt does not shift the entries still to be checked.
                for (int i = _pooledConnections.Count - 1; i >= 0; i--)
                {
                    if (result.Contains(_pooledConnections[i]))
                    {
                        _pooledConnections.RemoveAt(i);
                    }
                }
            }
        }
    }
}
