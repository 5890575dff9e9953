/*
 * Maps a file-manager tree of folders and files onto Azure blob storage: the root lists
 * containers, and below a container a folder is a shared prefix of blob names. Connect builds
 * _blobClient and sets RootPwd and CurrentPWD, which nearly every other member reads, so it has to
 * run first. Most public operations log to Transcript, check names against the cached children of
 * CurrentPWD, call a private Internal* helper, and send any failure through
 * HandleStorageServerException and then ThrowException. Renames and moves copy blobs to their new
 * names and then delete the old ones. File transfers draw on a pool of up to four duplicated
 * connectors, guarded by _lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using FTP.Data.Connectors;
using FTP.Data.Connectors.Exceptions;
using FTP.Managers;

namespace FTP.Data
{
    public class AzureConnector : Connector
    {
        /// <summary>
        /// Guards _pooledConnections and the IsInUse flags of its entries in the pool methods at
        /// the end of the class.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Set by Connect or Duplicate and set to null by Disconnect. Every storage request goes
        /// through it, so Connect has to run again after a Disconnect.
        /// </summary>
        private CloudBlobClient _blobClient;
        public CloudBlobClient BlobClient { get { return _blobClient; } }
        /// <summary>
        /// Becomes true only when Connect has also finished setting the working directory, and
        /// false again on Disconnect.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Created on first use in GetPooledConnection. Duplicate hands the same list reference to
        /// the copy it makes.
        /// </summary>
        private List<PooledAzureConnection> _pooledConnections;

        /// <summary>
        /// GetPooledConnection copies this value to each pooled connector when it hands the
        /// connector out, so uploads use the current headers.
        /// </summary>
        public override BindingList<CloudHeader> UploadHeaders { get; set; }

        public override bool IsConnected
        {
            get { return _connected; }
        }

        /// <summary>
        /// Text stored in the marker blob that InternalCreateDirectory writes, so that a folder
        /// with no files still has a blob under its prefix and so appears in listings.
        /// </summary>
        private string folderFile = "This file is here so that the folder may exist.";

        /// <summary>
        /// Creates a container named after folder.Name, opens it to public Container access, and
        /// copies the container's timestamp into both dates. OwnerCanWrite is the flag that
        /// SetPermissions turns into Container access, so the cached right agrees with the access
        /// just set.
        /// </summary>
        private FSDirectory InternalCreateContainer(FSDirectory folder)
        {
            CloudBlobContainer container = _blobClient.GetContainerReference(folder.Name);
            container.Create();
            BlobContainerPermissions permissions = new BlobContainerPermissions();
            permissions.PublicAccess = BlobContainerPublicAccessType.Container;
            container.SetPermissions(permissions);

            folder.Right = new FSRight { OwnerCanWrite = true };
            folder.CreationDate = container.Properties.LastModifiedUtc;
            folder.ModificationDate = container.Properties.LastModifiedUtc;
            return folder;
        }

        /// <summary>
        /// Writes a ".steed" marker blob under the folder path, with the leading separator removed
        /// so the name begins with the container. For example, with "/" as PathSeparator,
        /// "/photos/2020" becomes the blob "photos/2020/.steed". A plain FSRight is given because
        /// rights are only handled at container level.
        /// </summary>
        private FSDirectory InternalCreateDirectory(FSDirectory folder)
        {
            CloudBlob dirBlob = _blobClient.GetBlobReference(folder.FullPath.Substring(1) + PathSeparator + ".steed");
            dirBlob.UploadText(folderFile);
            BlobContainerPermissions permissions = new BlobContainerPermissions();
            folder.Right = new FSRight();
            folder.CreationDate = dirBlob.Properties.LastModifiedUtc;
            folder.ModificationDate = dirBlob.Properties.LastModifiedUtc;
            return folder;
        }

        /// <summary>
        /// Uploads an empty blob, so Size comes back as 0. The dates come from the properties
        /// returned by the upload.
        /// </summary>
        private FSFile InternalCreateFile(FSFile file)
        {
            CloudBlob blob = _blobClient.GetBlobReference(file.FullPath.Substring(1));
            blob.UploadByteArray(new byte[] { });
            file.CreationDate = blob.Properties.LastModifiedUtc;
            file.ModificationDate = blob.Properties.LastModifiedUtc;
            file.Size = blob.Properties.Length;
            return file;
        }

        /// <summary>
        /// Fills the children of one element. The root lists containers, any other folder lists
        /// blobs, and a file gets nothing. With recurse set, the helpers call back here for each
        /// folder they find.
        /// </summary>
        private void InternalRetrieveChild(FSElement element, bool recurse)
        {
            // Each listing replaces the children listed before, so a folder listed twice (browsed,
            // then renamed, moved or deleted) holds each child once.
            if (element is FSFolder)
            {
                (element as FSFolder).Childs.Clear();
            }
            // The root is recognised by Equals against RootPwd, not by its path text.
            if (element.Equals(RootPwd))
            {
                RetrieveContainers(element, recurse);
            }
            else if (element is FSFolder)
            {
                RetrieveBlobs(element, recurse);
            }
        }

        /// <summary>
        /// Deletes depth first. It takes a fresh one-level listing, deletes the files, recurses
        /// into the subfolders, and then removes the folder itself. A folder whose parent is the
        /// root is a container, and that container is deleted as a whole.
        /// </summary>
        private void InternalDeleteDir(FSDirectory folder)
        {
            InternalRetrieveChild(folder, false);
            // The cached children are cleared after the loop so that the in-memory folder matches
            // the now-empty storage.
            if (folder.Childs.Count > 0)
            {
                foreach (FSElement fseInFolder in folder.Childs)
                {
                    if (fseInFolder is FSFile)
                    {
                        InternalDeleteFile(fseInFolder as FSFile);
                    }
                    else
                    {
                        InternalDeleteDir(fseInFolder as FSFolder);
                    }
                }
                folder.Childs.Clear();
            }
            if (folder.Parent != null && folder.Parent.Equals(RootPwd))
            {
                _blobClient.GetContainerReference(folder.FullPath.Substring(1)).Delete();
            }
            else
            {
                // A blob standing for the folder may be named with or without a trailing slash.
                // The form matching FullPath is tried first, then the other one. For example,
                // "/c/dir" tries "c/dir" and then "c/dir/", while "/c/dir/" tries "c/dir/" and
                // then "c/dir".
                bool hasEndingSlash = false;
                if (folder.FullPath.EndsWith("/"))
                    hasEndingSlash = true;
                CloudBlob blob = _blobClient.GetBlobReference(folder.FullPath.Substring(1));
                if (!blob.DeleteIfExists())
                {
                    if (hasEndingSlash)
                        blob = _blobClient.GetBlobReference(folder.FullPath.Substring(1, Math.Max(0, folder.FullPath.Length - 2)));
                    else
                        blob = _blobClient.GetBlobReference(folder.FullPath.Substring(1) + "/");
                    blob.DeleteIfExists();
                }
            }
        }

        /// <summary>
        /// Delete throws when the blob is missing. The public callers turn that into a connector
        /// exception.
        /// </summary>
        private void InternalDeleteFile(FSFile file)
        {
            CloudBlob blob = _blobClient.GetBlobReference(file.FullPath.Substring(1));
            blob.Delete();
        }

        /// <summary>
        /// The new blob name is FolderPath with newName appended directly. The file object is
        /// updated only after both the copy and the delete succeed. If the copy throws, nothing
        /// changes. If the delete throws, both blobs exist and the object keeps its old path.
        /// </summary>
        private void InternalRenameFile(FSFile file, string newName)
        {
            string folderPath = file.FolderPath + newName;
            CloudBlob blobNew = _blobClient.GetBlobReference(folderPath.Substring(1));
            CloudBlob blobOld = _blobClient.GetBlobReference(file.FullPath.Substring(1));
            blobNew.CopyFromBlob(blobOld);
            blobOld.Delete();
            file.FullPath = folderPath;
            file.Name = newName;
            file.Extension = Utils.GetExtension(file.Name);
        }

        /// <summary>
        /// Copies a folder tree under newFolder: it writes a marker for the new folder, attaches it
        /// to the cached tree, then copies each file and recurses into each subfolder. The source
        /// is left in place; MoveDir and RenameDir delete it afterwards when they are asked to.
        /// </summary>
        private void InternalMoveDir(FSDirectory folder, FSDirectory newFolder)
        {
            // Create new folder
            FSFolder folderMoved = new FSFolder(folder as FSFolder);
            // The new path is the destination's FolderPath, a separator, and the moved folder's
            // own name.
            folderMoved.FullPath = newFolder.FolderPath + PathSeparator + folderMoved.Name;
            folderMoved = InternalCreateDirectory(folderMoved) as FSFolder;
            folderMoved.Parent = newFolder;
            newFolder.AddChild(folderMoved);

            // Recursively copy the subfolders and files
            InternalRetrieveChild(folder, false);
            foreach (FSElement fse in folder.Childs)
            {
                if (fse is FSFile)
                {
                    InternalMoveFile(fse as FSFile, folderMoved, null);
                }
                else
                {
                    InternalMoveDir(fse as FSDirectory, folderMoved);
                }
            }
        }

        /// <summary>
        /// Copies one blob into newFolder and adds a new FSFile for it to the destination's cached
        /// children. A null or empty newFileName keeps the original name. The source blob and its
        /// FSFile are left as they are.
        /// </summary>
        private void InternalMoveFile(FSFile file, FSDirectory newFolder, string newFileName)
        {
            // initialize a new file
            FSFile fileMoved = new FSFile(file);
            string filename = (String.IsNullOrEmpty(newFileName) == true) ? file.Name : newFileName;
            fileMoved.Name = filename;
            fileMoved.FullPath = newFolder.FolderPath + PathSeparator + filename;

            // Copy the blob
            CloudBlob blobDest = _blobClient.GetBlobReference(fileMoved.FullPath.Substring(1));
            CloudBlob blobSrc = _blobClient.GetBlobReference(file.FullPath.Substring(1));
            blobDest.CopyFromBlob(blobSrc);
            fileMoved.Parent = newFolder;
            newFolder.AddChild(fileMoved);
        }

        #region Connector methods implementation

        /// <summary>
        /// Loads the storage client DLL from the folder of the executing assembly only to log its
        /// name and version. It then connects, builds the root and selects the starting directory.
        /// </summary>
        public override void Connect(Site site)
        {
            Assembly executingAssembly = Assembly.LoadFrom(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Microsoft.WindowsAzure.StorageClient.dll");
            AssemblyName assemblyName = executingAssembly.GetName();
            Transcript.WriteLine("Microsoft Azure (" + assemblyName.Name + " " + assemblyName.Version.ToString() + ")");
            Transcript.WriteLine(string.Empty);

            ConnectionAvailable();

            try
            {
                // Site has to be assigned before PrepareConnection, because that method reads
                // Site.Login and Site.Password.
                Site = site;
                Transcript.WriteLine("Connecting to Windows Azure account " + Site.Login);

                _blobClient = PrepareConnection();

                Transcript.WriteLine("Connected to Windows Azure account " + Site.Login);

                // Must come before SetWorkingDirectory, which reads RootPwd and CurrentPWD.
                SetRootDirectory();

                // An empty RootDir starts at the root and lists it. Otherwise the path is resolved
                // one segment at a time from CurrentPWD.
                if (String.IsNullOrEmpty(Site.RootDir))
                {
                    SetWorkingDirectory(RootPwd, true, true);
                }
                else
                {
                    SetWorkingDirectory(Site.RootDir, true);
                }
                _connected = true;
            }
            catch (FormatException e)
            {
                throw new AuthenticationException("Cannot authenticate the user", site, e);
            }
        }

        /// <summary>
        /// The blob service address, {0} standing for the account; null for the account's own address on Azure.
        /// </summary>
        public static string BlobEndpointFormat = ConfigurationManager.AppSettings["Azure.BlobEndpoint"];

        public CloudBlobClient PrepareConnection()
        {
            var credentials = new StorageCredentialsAccountAndKey(Site.Login, Site.Password);
            CloudBlobClient re = BlobEndpointFormat == null
                ? new CloudStorageAccount(credentials, useHttps: true).CreateCloudBlobClient()
                : new CloudBlobClient(new Uri(string.Format(BlobEndpointFormat, Site.Login)), credentials);
            re.RetryPolicy = RetryPolicies.NoRetry();
            return re;
        }

        /// <summary>
        /// The copy gets its own new client but shares Site, UploadHeaders, RootPwd and the pool
        /// list. Its _connected stays false and its CurrentPWD is not set by this method.
        /// </summary>
        public AzureConnector Duplicate()
        {
            return new AzureConnector() { Site = Site, _blobClient = this.PrepareConnection(), UploadHeaders = UploadHeaders, RootPwd=RootPwd ,_pooledConnections=_pooledConnections};
        }

        /// <summary>
        /// Only drops the client and the flag. The cached tree under RootPwd is kept.
        /// </summary>
        public override void Disconnect()
        {
            _blobClient = null;
            _connected = false;
            Transcript.WriteLine("Disconnected from Windows Azure");
        }

        /// <summary>
        /// Each container becomes an FSFolder marked IsContainer, with its path taken from the
        /// container URI. One extra GetPermissions request per container reads its public access
        /// level. That level sets one distinct FSRight flag and the word shown in the transcript.
        /// </summary>
        private void RetrieveContainers(FSElement element, bool recurse)
        {
            IEnumerable<CloudBlobContainer> listContainer = _blobClient.ListContainers();
            if (listContainer != null)
            {
                foreach (CloudBlobContainer container in listContainer)
                {
                    FSFolder folder;
                    folder = new FSFolder(container.Name, container.Uri.AbsolutePath);
                    folder.ModificationDate = container.Properties.LastModifiedUtc;
                    folder.Parent = element as FSFolder;
                    folder.IsContainer = true;

                    var permi = container.GetPermissions().PublicAccess;
                    string access = string.Empty;
                    switch (permi)
                    {
                        case BlobContainerPublicAccessType.Blob:
                            folder.Right = new FSRight(true, false, false, false, false, false, false, false, false);
                            access = "blob";
                            break;
                        case BlobContainerPublicAccessType.Container:
                            folder.Right = new FSRight(false, true, false, false, false, false, false, false, false);
                            access = "container";
                            break;
                        case BlobContainerPublicAccessType.Off:
                            folder.Right = new FSRight(false, false, true, false, false, false, false, false, false);
                            access = "none";
                            break;
                    }
                    Transcript.WriteLine(string.Format("container {0,10} {1,20} {2}", access, folder.ModificationDate.ToString(), folder.Name));
                    (element as FSFolder).Childs.Add(folder);
                    // With recurse set, each container is listed straight after it is attached, so
                    // the whole account is walked depth first.
                    if (recurse && folder != null)
                    {
                        InternalRetrieveChild(folder, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the blob-name prefix of the element's path inside its container. For example,
        /// "/photos/2020/jan" in container "photos" gives "2020/jan/". The container itself,
        /// "/photos", gives an empty string, which matches every blob.
        /// </summary>
        public string GetPrefix(FSElement element)
        {
            string containerName = GetContainerName(element);
            string re = element.FullPath.Substring(containerName.Length + 1, element.FullPath.Length - containerName.Length - 1);
            if (String.IsNullOrEmpty(re)) return string.Empty;
            return element.FullPath.Substring(containerName.Length + 2) + "/";
        }

        /// <summary>
        /// Lists the whole container flat on every call and keeps only the entries that sit one
        /// level under the element, so the cost grows with the container's size and not with the
        /// folder's. Only block blobs are considered.
        /// </summary>
        private void RetrieveBlobs(FSElement element, bool recurse)
        {
            string prefix = GetPrefix(element);
            CloudBlobContainer container = _blobClient.GetContainerReference(GetContainerName(element));
            BlobRequestOptions requestOptions = new BlobRequestOptions();
            requestOptions.UseFlatBlobListing = true;
            IEnumerable<IListBlobItem> listBlobs = container.ListBlobs(requestOptions);
            if (listBlobs != null)
            {
                foreach (IListBlobItem blobItem in listBlobs)
                {
                    if (blobItem is CloudBlockBlob)
                    {
                        CloudBlockBlob block = blobItem as CloudBlockBlob;
                        FSElement child = null;
                        string type = string.Empty;
                        // Blobs typed application/directory are folder entries. One becomes a
                        // child only when the path of its parent, from GetFolderPath, equals the
                        // element's FolderPath.
                        if (block.Properties.ContentType == "application/directory")
                        {
                            string folderPath = GetFolderPath(block);
                            if (element.FolderPath == folderPath)
                            {
                                type = "folder";
                                child = new FSFolder(block.Name.Substring(prefix.Length), block.Uri.LocalPath);
                            }
                        }
                        else if (block.Name.StartsWith(prefix))
                        {
                            // Entries below deeper folders collapse to the first segment. For
                            // example, with prefix "2020/", the blob "2020/b.txt" gives the file
                            // "b.txt", and "2020/jan/a.txt" gives the folder "jan". Blobs such as
                            // "2020/" (nothing left) or "2020//x" (empty first segment) give no
                            // child.
                            string childName = block.Name.Substring(prefix.Length);
                            if (!string.IsNullOrEmpty(childName))
                            {
                                string[] words = childName.Split(new[] { '/' });
                                if (words.Count() == 1)
                                {
                                    child = new FSFile(childName, block.Uri.LocalPath);
                                    (child as FSFile).Extension = Utils.GetExtension(childName);
                                    type = "file";
                                }
                                else if (words.Count() > 1 && !string.IsNullOrEmpty(words[0]) && ((element as FSFolder).ChildsFolders.FirstOrDefault(o => o.Name == words[0]) == null))
                                {
                                    type = "folder";
                                    child = new FSFolder(words[0], element.FolderPath + "/" + words[0]);
                                }
                            }
                        }
                        if (child != null)
                        {
                            // A folder implied by a blob takes that blob's size and date, namely
                            // the first blob met under it.
                            child.Right = new FSRight();
                            child.ModificationDate = block.Properties.LastModifiedUtc;
                            child.Size = block.Properties.Length;
                            Transcript.WriteLine(string.Format("{0,-6} {1,10} {2,20} {3}", type, child.Size, child.ModificationDate.ToString(), child.Name));
                            child.Parent = element as FSFolder;
                            (element as FSFolder).Childs.Add(child);
                        }
                        // child can be a folder only if it was added as a child above, so recursion
                        // always starts from a node already attached to this tree.
                        if (recurse && child is FSDirectory)
                        {
                            InternalRetrieveChild(child, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new FSFolder from the path text alone, without calling storage, so the result
        /// isn't the cached parent object. For example, "/photos/2020" gives "photos" at "/photos",
        /// and "/photos" gives "/" with an empty name. A path with no separator throws inside
        /// Substring and gives null.
        /// </summary>
        public override FSDirectory RetrieveParent(FSElement element, bool list = true)
        {
            FSDirectory re = null;
            if (element.FullPath == PathSeparator)
            {
                return null;
            }
            else
            {
                try
                {
                    string path = element.FullPath.Substring(0, element.FullPath.LastIndexOf(PathSeparator));
                    if (string.IsNullOrEmpty(path))
                    {
                        path = PathSeparator;
                    }
                    re = new FSFolder(path.Substring(path.LastIndexOf(PathSeparator) + 1), path);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
            return re;
        }

        /// <summary>
        /// Re-lists only the current folder and logs each entry. Rebuilding the cached children
        /// from storage discards anything cached before.
        /// </summary>
        public override void List()
        {
            Transcript.WriteLine(string.Format("Command: listing \"{0}\"", CurrentPWD.FullPath));

            CurrentPWD.Childs.Clear();
            RetrieveChilds(CurrentPWD, false, true);
        }

        /// <summary>
        /// Resolves a path relative to CurrentPWD; empty segments, such as those from a leading
        /// "/", are dropped. For example, "photos/2020" lists CurrentPWD, finds "photos", makes it
        /// current, and recurses with "2020", which selects that folder and lists it. If no segment
        /// matches any child, the root is selected.
        /// </summary>
        protected override void SetWorkingDirectory(string newDirectory, bool retry = true)
        {
            bool isPrefix = true;
            string[] directoryList = newDirectory.Split(new char[] { '/' },StringSplitOptions.RemoveEmptyEntries);
            RetrieveChilds(CurrentPWD, false, true);

            for (int i = 0; i < directoryList.Length; i++)
            {
                string folder = directoryList[i];
                foreach (FSFolder child in CurrentPWD.ChildsFolders)
                {
                    if (child.Name == folder)
                    {
                        // isPrefix turns false only when a segment matches a child name, and that
                        // is what stops the fallback to the root.
                        isPrefix = false;
                        if (i == directoryList.Length - 1)
                        {
                            SetWorkingDirectory(child, true, true);
                        }
                        else
                        {
                            CurrentPWD = child;
                            // The recursive call gets the segments that follow this one.
                            SetWorkingDirectory(string.Join("/", directoryList.Skip(i + 1)), true);
                        }
                    }
                }
            }
            if (isPrefix)
            {
                SetWorkingDirectory(RootPwd, true, true);
            }
        }

        /// <summary>
        /// Selecting a folder with reListContent set always rebuilds its children from storage.
        /// Without it, the cached listing is kept.
        /// </summary>
        public override void SetWorkingDirectory(FSDirectory folder, bool retry = true, bool reListContent = true)
        {
            Transcript.WriteLine(string.Format("Command: change directory \"{0}\"", folder.FullPath));

            CurrentPWD = folder;
            if (reListContent)
            {
                CurrentPWD.Childs.Clear();
                List();
            }
        }

        public override FSDirectory GetWorkingDirectory()
        {
            return CurrentPWD;
        }

        public override FSDirectory GetRootDirectory()
        {
            return RootPwd;
        }

        /// <summary>
        /// Both listing paths pass through this method's error handling.
        /// </summary>
        public override void RetrieveChilds(FSElement element, bool recurse, bool retry = true)
        {
            try
            {
                InternalRetrieveChild(element, recurse);
            }
            catch (Exception e)
            {
                // HandleStorageServerException may throw a more specific exception. When it
                // returns without throwing, ThrowException gets the original exception. Each
                // public operation below follows this pattern.
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.List, element);
                }
                ThrowException(e, ExceptionMethod.List, element);
            }
        }

        public override void CreateDir(FSDirectory folder, bool retry = true)
        {
            // At the root a new directory is a container and must follow the container naming
            // rules. Below the root it is a folder marker.
            if (CurrentPWD.Equals(RootPwd))
            {
                Transcript.WriteLine(string.Format("Command: create container \"{0}\"", folder.FullPath));
                try
                {
                    // The storage library's own container-name rules are applied before any
                    // request, and its ArgumentException is wrapped with the site and the folder.
                    Microsoft.Azure.Storage.NameValidator.ValidateContainerName(folder.Name);
                }
                catch (ArgumentException e)
                {
                    throw new InvalidContainerNameException("Invalid container name", Site, folder, e);
                }
            }
            else
            {
                Transcript.WriteLine(string.Format("Command: create directory \"{0}\"", folder.FullPath));
                // A folder name must be one non-empty segment, because a "/" would open a deeper
                // prefix in the blob name.
                if (folder.Name.Contains("/") || String.IsNullOrEmpty(folder.Name))
                {
                    throw new InvalidFolderNameException("Invalid folder name", Site, folder, folder.Name);
                }
            }
            // Duplicates are found only among the cached folders of CurrentPWD, so the check
            // relies on a recent listing.
            foreach (FSElement fse in CurrentPWD.ChildsFolders)
            {
                if (fse.Name == folder.Name)
                {
                    throw new FileAlreadyExistsException("File Exists", Site, folder);
                }
            }
            try
            {
                // At the root the container takes its name from folder.Name. Below it, the marker
                // path comes from folder.FullPath. The caller therefore keeps FullPath consistent
                // with CurrentPWD and Name.
                folder = CurrentPWD.Equals(RootPwd) ? InternalCreateContainer(folder) : InternalCreateDirectory(folder);
                folder.Parent = CurrentPWD;
                CurrentPWD.AddChild(folder);
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.CreateDirectory, folder);
                }
                ThrowException(e, ExceptionMethod.CreateDirectory, folder);
            }
        }

        public override void ExecuteCommand(string command)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates an empty blob in the current folder after checking the name and the cached
        /// files.
        /// </summary>
        public override void CreateFile(FSFile file, bool retry = true)
        {
            Transcript.WriteLine(string.Format("Command: create file \"{0}\"", file.FullPath));

            if (file.Name.Contains("/"))
            {
                throw new InvalidFolderNameException("Invalid file name", Site, file, file.Name);
            }
            // Only files count as clashes here. A folder of the same name is not checked.
            foreach (FSElement fse in CurrentPWD.Childs)
            {
                if (fse is FSFile && fse.Name == file.Name)
                {
                    throw new FileAlreadyExistsException("File Exists", Site, file);
                }
            }
            try
            {
                file = InternalCreateFile(file);
                file.Parent = CurrentPWD;
                CurrentPWD.AddChild(file);
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.CreateFile, file);
                }
                ThrowException(e, ExceptionMethod.CreateFile, file);
            }
        }

        /// <summary>
        /// removeFromParent set to false leaves the cached tree untouched, for callers that clear
        /// or rebuild it themselves. The transcript calls the target a container when its parent is
        /// the root.
        /// </summary>
        public void DeleteDir(FSDirectory folder, bool removeFromParent, bool retry = true)
        {
            try
            {
                if (folder.Parent != null && folder.Parent.Equals(RootPwd))
                {
                    Transcript.WriteLine(string.Format("Command: delete container \"{0}\"", folder.FullPath));
                }
                else
                {
                    Transcript.WriteLine(string.Format("Command: delete directory \"{0}\"", folder.FullPath));
                }
                InternalDeleteDir(folder);
                if (removeFromParent)
                {
                    folder.Parent.RemoveChild(folder);
                }
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.DeleteDirectory, folder);
                }
                ThrowException(e, ExceptionMethod.DeleteDirectory, folder);
            }
        }

        /// <summary>
        /// The public overload always removes the folder from its parent's cached children.
        /// </summary>
        public override void DeleteDir(FSDirectory folder, bool retry = true)
        {
            DeleteDir(folder, true, retry);
        }

        /// <summary>
        /// Deletes one blob. When asked to, it also detaches the file from the cached tree.
        /// </summary>
        public void DeleteFile(FSFile file, bool removeFromParent, bool retry = true)
        {
            try
            {
                Transcript.WriteLine(string.Format("Command: delete file \"{0}\"", file.FullPath));

                InternalDeleteFile(file);
                if (removeFromParent)
                {
                    file.Parent.RemoveChild(file);
                }
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.DeleteFile, file);
                }
                ThrowException(e, ExceptionMethod.DeleteFile, file);
            }
        }


        /// <summary>
        /// The public overload always detaches the file from its parent.
        /// </summary>
        public override void DeleteFile(FSFile file, bool retry = true)
        {
            DeleteFile(file, true, retry);
        }

        /// <summary>
        /// Renames by copying. It creates the new container or marker under CurrentPWD, copies
        /// every blob below the old folder, and then deletes the old tree. The folder is taken to
        /// be a child of CurrentPWD, since both the clash check and the new path use CurrentPWD. If
        /// it fails part way, both trees can exist.
        /// </summary>
        public override void RenameDir(FSDirectory folder, string newName, bool retry = true)
        {
            if (folder.Name == newName)
            {
                return;
            }
            foreach (FSElement fse in CurrentPWD.ChildsFolders)
            {
                if (((FSDirectory)fse).Name == newName)
                {
                    throw new FileAlreadyExistsException("File Exists", Site, folder);
                }
            }
            try
            {
                // Creation
                FSFolder folderMoved = new FSFolder(folder as FSFolder);
                folderMoved.Name = newName;
                // At the root, the new name is appended to the root's FolderPath without an extra
                // separator.
                if (CurrentPWD.Equals(RootPwd))
                {
                    folderMoved.FullPath = CurrentPWD.FolderPath + newName;
                }
                else
                {
                    folderMoved.FullPath = CurrentPWD.FolderPath + PathSeparator + newName;
                }
                Transcript.WriteLine(string.Format("Command: rename folder \"{0}\" \"{1}\"", folder.FullPath, folderMoved.FullPath));

                folderMoved.Parent = CurrentPWD;
                if (CurrentPWD.Equals(RootPwd))
                {
                    folderMoved = InternalCreateContainer(folderMoved) as FSFolder;
                    // The new container keeps the public access of the one it replaces.
                    _blobClient.GetContainerReference(newName).SetPermissions(_blobClient.GetContainerReference(folder.Name).GetPermissions());
                    // The cached right is copied along with the container's access level, so the
                    // new entry shows the same access.
                    folderMoved.Right = folder.Right;
                }
                else
                {
                    folderMoved = InternalCreateDirectory(folderMoved) as FSFolder;
                }
                CurrentPWD.AddChild(folderMoved);

                // Recursively copy the subfolders and files
                InternalRetrieveChild(folder, false);
                foreach (FSElement fse in folder.Childs)
                {
                    if (fse is FSFile)
                    {
                        InternalMoveFile(fse as FSFile, folderMoved, null);
                    }
                    else
                    {
                        InternalMoveDir(fse as FSFolder, folderMoved);
                    }
                }
                // Deletion
                InternalDeleteDir(folder);
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.RenameDirectory, folder);
                }
                ThrowException(e, ExceptionMethod.RenameDirectory, folder);
            }
        }

        /// <summary>
        /// The clash check covers only the cached files of CurrentPWD. The name is logged before
        /// the "/" check, so a rejected name still appears in the transcript.
        /// </summary>
        public override void RenameFile(FSFile file, string newName, bool retry = true)
        {
            if (file.Name == newName)
            {
                return;
            }
            foreach (FSElement fse in CurrentPWD.Childs)
            {
                if (fse is FSFile && fse.Name == newName)
                {
                    throw new FileAlreadyExistsException("File Exists", Site, file);
                }
            }
            Transcript.WriteLine(string.Format("Command: rename file \"{0}\" \"{1}\"", file.FullPath, file.FolderPath + newName));

            if (newName.Contains("/"))
            {
                throw new InvalidFolderNameException("Invalid file name", Site, file, newName);
            }
            try
            {
                InternalRenameFile(file, newName);
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.RenameFile, file);
                }
                ThrowException(e, ExceptionMethod.RenameFile, file);
            }
        }

        /// <summary>
        /// The target path is built only to detect a move onto itself and for the transcript.
        /// Collapsing "//" handles a root destination; for example, "/" plus "x" gives "//x", which
        /// becomes "/x". With delete set to false, the folder is copied instead of moved.
        /// </summary>
        public override void MoveDir(FSDirectory folder, FSDirectory newFolder, bool delete = true, bool sameDrive = true, bool retry = true)
        {
            try
            {
                string newPath = newFolder.FullPath + PathSeparator + folder.Name;
                newPath = newPath.Replace("//", "/");
                if (folder.FullPath == newPath)
                {
                    return;
                }
                Transcript.WriteLine(string.Format("Command: move directory \"{0}\" \"{1}\"", folder.FullPath, newPath));

                InternalMoveDir(folder, newFolder);
                if (delete)
                {
                    InternalDeleteDir(folder);
                }
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.MoveDirectory, folder);
                }
                ThrowException(e, ExceptionMethod.MoveDirectory, folder);
            }
        }

        /// <summary>
        /// The same check as MoveDir, but built from the destination's FolderPath. The source blob
        /// is deleted only after the copy has succeeded, and only when delete is set.
        /// </summary>
        public override void MoveFile(FSFile file, FSDirectory newFolder, bool delete = true, string newFileName = null, bool retry = true)
        {
            string filename = (String.IsNullOrEmpty(newFileName) == true) ? file.Name : newFileName;
            string newPath = newFolder.FolderPath + PathSeparator + filename;
            newPath = newPath.Replace("//", "/");
            if (file.FullPath == newPath)
            {
                return;
            }
            Transcript.WriteLine(string.Format("Command: move file \"{0}\" \"{1}\"", file.FullPath, newPath));

            try
            {
                InternalMoveFile(file, newFolder, newFileName);
                if (delete)
                {
                    InternalDeleteFile(file);
                }
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.MoveFile, file);
                }
                ThrowException(e, ExceptionMethod.MoveFile, file);
            }
        }

        /// <summary>
        /// Only containers directly under the root have an access level. For anything else the
        /// method returns before any log entry or request.
        /// </summary>
        public override void SetPermissions(FSElement element, string mode, bool retry = true)
        {
            if (!element.Parent.Equals(RootPwd))
            {
                return;
            }
            CloudBlobContainer container = _blobClient.GetContainerReference(element.Name);
            BlobContainerPermissions permissions = new BlobContainerPermissions();
            string s = string.Empty;

            // The flags are read in order, and each later one overrides the earlier ones, so
            // OwnerCanExec wins. For example, OwnerCanRead together with OwnerCanWrite gives
            // Container access. With no flag set, the new permissions object is sent as built and
            // the transcript text stays empty.
            if (element.Right.OwnerCanRead)
            {
                permissions.PublicAccess = BlobContainerPublicAccessType.Blob;
                s = "Blob access";
            }

            if (element.Right.OwnerCanWrite)
            {
                permissions.PublicAccess = BlobContainerPublicAccessType.Container;
                s = "Container access";
            }

            if (element.Right.OwnerCanExec)
            {
                permissions.PublicAccess = BlobContainerPublicAccessType.Off;
                s = "None";
            }
            try
            {
                Transcript.WriteLine(string.Format("Command: set permission to \"{0}\" for \"{1}\"", s, element.FullPath));
                container.SetPermissions(permissions);
            }
            catch (Exception e)
            {
                if (e is StorageServerException)
                {
                    HandleStorageServerException(e as StorageServerException, ExceptionMethod.SetPermissions, element);
                }
                ThrowException(e, ExceptionMethod.SetPermissions, element);
            }
        }

        /// <summary>
        /// A folder exists if a container's URI path equals its FullPath, or if any block blob's
        /// URI path starts with FullPath plus a separator. For example, "/photos/2020" matches the
        /// blob path "/photos/2020/.steed". The blob listing runs even when a container has already
        /// matched.
        /// </summary>
        public override bool DirectoryExists(FSDirectory folder)
        {
            bool found = false;

            foreach (CloudBlobContainer container in _blobClient.ListContainers())
            {
                if (container.Uri.AbsolutePath.Equals(folder.FullPath))
                {
                    found = true;
                    break;
                }
            }

            bool foundDir = false;
            CloudBlobContainer c = _blobClient.GetContainerReference(GetContainerName(folder));
            BlobRequestOptions requestOptions = new BlobRequestOptions();
            requestOptions.UseFlatBlobListing = true;
            IEnumerable<IListBlobItem> listBlobs = c.ListBlobs(requestOptions);
            string folderPath = folder.FullPath;
            if (!folderPath.EndsWith(PathSeparator))
            {
                folderPath += PathSeparator;
            }
            foreach (IListBlobItem blobItem in listBlobs)
            {
                if ((blobItem is CloudBlockBlob)
                    && (blobItem as CloudBlockBlob).Uri.AbsolutePath.StartsWith(folderPath))
                {
                    foundDir = true;
                    break;
                }
            }

            return found || foundDir;
        }

        /// <summary>
        /// Lists the whole container flat and looks for one block blob whose URI path equals
        /// FullPath exactly.
        /// </summary>
        public bool FileExists(FSFile file)
        {
            CloudBlobContainer c = _blobClient.GetContainerReference(GetContainerName(file));
            BlobRequestOptions requestOptions = new BlobRequestOptions();
            requestOptions.UseFlatBlobListing = true;
            IEnumerable<IListBlobItem> listBlobs = c.ListBlobs(requestOptions);
            foreach (IListBlobItem blobItem in listBlobs)
            {
                if ((blobItem is CloudBlockBlob) && (blobItem as CloudBlockBlob).Uri.AbsolutePath.Equals(file.FullPath))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always null, because this connector has no links.
        /// </summary>
        public override FSElement GetLinkTarget(FSElement element)
        {
            return null;
        }

        #endregion Connector methods implementation

        /// <summary>
        /// Returns the second piece of FullPath split on the client's delimiter. For example,
        /// "/photos/2020/a" gives "photos", and "/" gives an empty string. The method needs a live
        /// _blobClient.
        /// </summary>
        public string GetContainerName(FSElement element)
        {
            return element.FullPath.Split(new string[] { _blobClient.DefaultDelimiter }, StringSplitOptions.None)[1];
        }

        /// <summary>
        /// The root is created only once. A later Connect keeps the existing RootPwd, its cached
        /// tree and CurrentPWD.
        /// </summary>
        private void SetRootDirectory()
        {
            if (RootPwd == null)
            {
                FSFolder root = new FSFolder(string.Empty, "/");
                RootPwd = root;
                CurrentPWD = RootPwd;
            }
        }

        /// <summary>
        /// Unescapes the last URI segment, treating "+" as a space, and removes it and its
        /// preceding separator from the local path. For example, "/photos/2020/jan" gives
        /// "/photos/2020".
        /// </summary>
        private string GetFolderPath(CloudBlockBlob block)
        {
            string name = Uri.UnescapeDataString(block.Uri.Segments.Last().Replace("+", "%20"));
            return block.Uri.LocalPath.Replace(PathSeparator + name, string.Empty);
        }

        private void HandleStorageServerException(StorageServerException ex, ExceptionMethod method, FSElement element)
        {
            // With the default endpoint the account name is part of the host name, so a host that
            // doesn't resolve is reported as a login failure. Any other network error goes to
            // ThrowException.
            if (ex.InnerException is System.Net.WebException)
            {
                if ((ex.InnerException as System.Net.WebException).Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                {
                    throw new AuthenticationException("Cannot authenticate user", Site);
                }
                ThrowException(ex.InnerException, method, element);
            }
            // A server error is reported as an unreachable host. Any other status returns, and the
            // caller's ThrowException handles it.
            if (ex.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                throw new UnreachableHostException("Host cannot be found", Site, ex);
            }
        }

        #region AsyncTransfer

        /// <summary>
        /// Both end methods only close the transfer. Nothing else on the connector needs releasing.
        /// </summary>
        public override void EndReceive(Transfer transfer)
        {
            transfer.Close();
        }

        public override void EndSend(Transfer transfer)
        {
            transfer.Close();
        }

        /// <summary>
        /// Both prepare methods build an AzureTransfer over this connector for the given path; they
        /// differ only in the TransferType they pass.
        /// </summary>
        public override Transfer PrepareReceive(FSElement path)
        {
            return new AzureTransfer(this, path, TransferType.Upload);
        }

        public override Transfer PrepareSend(FSElement path)
        {
            return new AzureTransfer(this, path, TransferType.Download);
        }

        /// <summary>
        /// Adds at most one new connector per call while the pool holds fewer than four. It then
        /// polls every 100 ms until a free entry is found, and marks that entry in use under the
        /// lock. For example, the first call creates one and takes it, while a fifth concurrent
        /// caller waits for a release. Each connection has to be returned through
        /// ReleasePooledConnection, or it stays in use.
        /// </summary>
        public override PooledConnection GetPooledConnection()
        {
            lock (_lock)
            {
                if (_pooledConnections == null) _pooledConnections = new List<PooledAzureConnection>();
                if (_pooledConnections.Count < 4)
                {
                    PooledAzureConnection pfc = null;
                    try
                    {
                        pfc = new PooledAzureConnection(this);
                        _pooledConnections.Add(pfc);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        // The failed connection is never added to the list. The error is passed on
                        // when no host has been selected yet or when no other connection can be
                        // waited for.
                        if (_pooledConnections.Count == 0 || (ioe.Message != null && ioe.Message == "Server string is null or empty."))
                        {
                            throw;
                        }
                    }
                }
            }

            PooledAzureConnection pc = null;
            while (pc == null)
            {
                lock (_lock)
                {
                    pc = _pooledConnections.FirstOrDefault(c => !c.IsInUse);
                    if (pc != null) pc.IsInUse = true;
                }
                if (pc == null) Thread.Sleep(100);
            }
            // The pooled connector gets the headers that are current at hand-out time, not the
            // ones current when it was created.
            pc.Connector.UploadHeaders = UploadHeaders;
            return pc;
        }

        /// <summary>
        /// Only clears the flag. The connector stays connected in the pool for reuse. A connection
        /// that isn't in this pool is ignored.
        /// </summary>
        public override void ReleasePooledConnection(PooledConnection connection)
        {
            PooledAzureConnection pc = null;
            lock (_lock)
            {
                pc = _pooledConnections.FirstOrDefault(c => c == connection);
                if (pc != null)
                {
                    pc.IsInUse = false;
                }
            }
        }

        /// <summary>
        /// Disconnects up to connectionsToReleaseCount of the free connectors and removes them from
        /// the pool. For example, with three free and a count of 1, the first free one goes. With a
        /// count of 0, nothing is released.
        /// </summary>
        public override void DisconnectPooledConnection(int connectionsToReleaseCount = 1)
        {
            IEnumerable<PooledAzureConnection> freeConnections = null;
            lock (_lock)
            {
                // The filtered list is copied under this lock; entries taken into use since then
                // are dropped again below before disconnecting.
                freeConnections = _pooledConnections.Where(c => !c.IsInUse).ToList();
            }
            if (freeConnections == null || freeConnections.Count() == 0)
            {
                return;
            }
            List<PooledAzureConnection> conToRelease = freeConnections.Take(connectionsToReleaseCount).ToList();
            lock (_lock)
            {
                conToRelease.RemoveAll(c => c.IsInUse);
                conToRelease.ForEach(conn => { conn.Connector.Disconnect(); });
                // Walks backwards so that removing an entry doesn't shift the indices still to be
                // visited.
                for (int i = _pooledConnections.Count - 1; i >= 0; --i)
                {
                    if (conToRelease.Contains(_pooledConnections[i])) _pooledConnections.RemoveAt(i);
                }
            }
        }

        #endregion AsyncTransfer
    }
}
