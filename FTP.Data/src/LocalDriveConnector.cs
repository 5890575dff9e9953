/*
 * Serves the local machine through the Connector contract. A virtual Computer folder lists the
 * drives, a virtual Network folder lists computers found through Shares, a computer lists its
 * shares, and ordinary paths are read with System.IO. Connect makes Computer the root and lists a
 * starting folder, and every SetWorkingDirectory call replaces CurrentPWD and, by default, relists
 * it through List and RetrieveChilds. File operations change the disk first and then update the
 * in-memory tree of parents and children, sending failures to ThrowException with the kind of
 * operation.
 */
using System;
using System.IO;
using System.Linq;
using FTP.Data.Connectors.Exceptions;
using FTP.Managers;
using Microsoft.VisualBasic.FileIO;

namespace FTP.Data
{
    /// <summary>
    /// Connector over the local drives and the Windows network: Computer lists the drives,
    /// Network the computers, a computer its shares, and any other directory its folders and files.
    /// </summary>
    public class LocalDriveConnector : Connector
    {
        /// <summary>
        /// Each is built lazily and kept for the connector's life, so the Equals tests in
        /// RetrieveChilds and RetrieveParent always compare against the same objects.
        /// </summary>
        private FSDirectory _computer;
        private FSDirectory _network;

        public LocalDriveConnector()
        {
            // On Windows this is a backslash.
            PathSeparator = Path.DirectorySeparatorChar.ToString();
        }

        public FSDirectory Computer
        {
            get
            {
                if (_computer == null)
                    _computer = new FSFolder("Computer", "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}");
                return _computer;
            }
        }

        public FSDirectory Network
        {
            get
            {
                // A path of two backslashes stands for the network root, and RetrieveParent maps
                // computers back to this folder.
                if (_network == null)
                    _network = new FSFolder("Network", @"\\");
                return _network;
            }
        }

        public override void Connect(Site site)
        {
            Site = site;
            // The root is the virtual Computer folder whatever folder the session starts in.
            RootPwd = Computer;
            // Falls back to the user's Documents folder when the site is null, has no local
            // folder, or names one that doesn't exist.
            string start = site != null && !string.IsNullOrEmpty(site.LocalDir) && Directory.Exists(site.LocalDir)
                ? site.LocalDir
                : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The start folder is listed at once, so if listing throws, IsConnected is never set.
            SetWorkingDirectory(start);
            IsConnected = true;
        }

        public override void Disconnect()
        {
            IsConnected = false;
        }

        public override void RetrieveChilds(FSElement element, bool recurse, bool retry = true)
        {
            // Files have no children, so anything but a directory is ignored.
            var parent = element as FSDirectory;
            if (parent == null)
                return;
            try
            {
                // The two virtual folders and computers are tested before the default branch,
                // which reads any other directory from disk.
                if (parent.Equals(Computer))
                {
                    foreach (DriveInfo info in DriveInfo.GetDrives())
                    {
                        var drive = new FSDrive(info.Name, info.Name) { DriveType = info.DriveType };
                        // Reading VolumeLabel from a drive that isn't ready, such as an empty disc
                        // drive, throws, so the label is read only from ready drives.
                        if (info.IsReady)
                            drive.VolumeLabel = info.VolumeLabel;
                        parent.AddChild(drive);
                    }
                }
                else if (parent.Equals(Network))
                {
                    var computers = new Shares().ListNetworkComputer();
                    // Shares may return null, and then the folder stays empty.
                    if (computers != null)
                        computers.ToList().ForEach(parent.AddChild);
                }
                else if (parent is FSComputer)
                {
                    var shares = new Shares().ListSharesOnNetworkComputer((FSComputer)parent);
                    if (shares != null)
                        shares.ToList().ForEach(parent.AddChild);
                }
                else
                {
                    // Children are appended, not replaced; List clears the folder first, so other
                    // callers reusing a folder must clear it themselves.
                    var directory = new DirectoryInfo(parent.FullPath);
                    foreach (DirectoryInfo info in directory.GetDirectories())
                    {
                        var folder = new FSFolder(info.Name, info.FullName)
                        {
                            CreationDate = info.CreationTime,
                            ModificationDate = info.LastWriteTime,
                            Hidden = (info.Attributes & FileAttributes.Hidden) != 0,
                            Right = new FSRight()
                        };
                        parent.AddChild(folder);
                        // With recurse set, each subfolder is filled depth-first before the files
                        // of the current folder are added.
                        if (recurse)
                            RetrieveChilds(folder, true, retry);
                    }
                    foreach (FileInfo info in directory.GetFiles())
                    {
                        // Files that FSFile.FromLocalFile returns null for are left out of the
                        // listing.
                        FSFile file = FSFile.FromLocalFile(info.FullName);
                        if (file == null)
                            continue;
                        file.Hidden = (info.Attributes & FileAttributes.Hidden) != 0;
                        parent.AddChild(file);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denial becomes PermissionDeniedException with the element; any other
                // failure goes to ThrowException as a listing error.
                throw new PermissionDeniedException(ex.Message, element);
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.List, element);
            }
        }

        public override FSDirectory RetrieveParent(FSElement element, bool list = true)
        {
            FSDirectory parentFolder;
            // The virtual roots have no parent, so callers get null.
            if (element.Equals(Computer) || element.Equals(Network))
                return null;
            // Drives sit under Computer and computers under Network, whatever their paths.
            if (element is FSDrive)
                parentFolder = Computer;
            else if (element is FSComputer)
                parentFolder = Network;
            else
            {
                // The trailing separator is trimmed so that C:\Data\ yields C:\ rather than
                // C:\Data; when no parent is found, Computer is used.
                DirectoryInfo parent = Directory.GetParent(element.FullPath.TrimEnd(Path.DirectorySeparatorChar));
                if (parent == null)
                    parentFolder = Computer;
                else if (element is FSShare)
                    parentFolder = new FSComputer(parent.Name, parent.FullName);
                else if (parent.Parent == null && parent.FullName != "/")
                    parentFolder = new FSDrive(parent.FullName, parent.FullName);
                else
                    parentFolder = new FSFolder(parent.Name, parent.FullName);
            }

            if (list)
            {
                try
                {
                    // Listing the parent also makes it the working directory; if that fails the
                    // parent is still returned, with its children cleared, instead of the error.
                    SetWorkingDirectory(parentFolder, true, true);
                }
                catch (Exception)
                {
                    parentFolder.Childs.Clear();
                }
            }
            return parentFolder;
        }

        public override void List()
        {
            // Clearing first keeps a relist from duplicating entries, since RetrieveChilds only
            // appends.
            CurrentPWD.Childs.Clear();
            RetrieveChilds(CurrentPWD, false);
        }

        protected override void SetWorkingDirectory(string newDirectory, bool retry = true)
        {
            // The folder name is the last path segment after trailing separators are trimmed, and
            // the content is always relisted.
            SetWorkingDirectory(new FSFolder(Path.GetFileName(newDirectory.TrimEnd(Path.DirectorySeparatorChar)), newDirectory), retry, true);
        }

        public override void SetWorkingDirectory(FSDirectory folder, bool retry = true, bool reListContent = true)
        {
            // Nothing checks that the folder exists: it becomes current even if listing it then
            // throws.
            CurrentPWD = folder;
            if (reListContent)
                List();
        }

        public override FSDirectory GetWorkingDirectory()
        {
            return CurrentPWD;
        }

        public override FSDirectory GetRootDirectory()
        {
            return RootPwd;
        }

        public override void CreateDir(FSDirectory folder, bool retry = true)
        {
            // An existing file or folder at that path is reported as FileAlreadyExistsException
            // before the disk is touched.
            if (Directory.Exists(folder.FullPath) || File.Exists(folder.FullPath))
                throw new FileAlreadyExistsException("File already exists", Site, folder);
            try
            {
                // Dates come from disk; the folder is then added to its own parent if set, else to
                // the current working folder.
                DirectoryInfo info = Directory.CreateDirectory(folder.FullPath);
                folder.CreationDate = info.CreationTime;
                folder.ModificationDate = info.LastWriteTime;
                folder.Right = new FSRight();
                (folder.Parent ?? CurrentPWD).AddChild(folder);
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.CreateDirectory, folder);
            }
        }

        public override void CreateFile(FSFile file, bool retry = true)
        {
            if (Directory.Exists(file.FullPath) || File.Exists(file.FullPath))
                throw new FileAlreadyExistsException("File already exists", Site, file);
            try
            {
                // The stream is closed at once, leaving an empty file; its dates take the local
                // clock rather than being read back from disk.
                File.Create(file.FullPath).Dispose();
                file.CreationDate = file.ModificationDate = DateTime.Now;
                file.Extension = Utils.GetExtension(file.Name);
                file.Right = new FSRight();
                (file.Parent ?? CurrentPWD).AddChild(file);
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.CreateFile, file);
            }
        }

        /// <summary>
        /// Deletes for good when DeletePermanently is set, else moves the folder to the recycle bin.
        /// </summary>
        public override void DeleteDir(FSDirectory folder, bool retry = true)
        {
            try
            {
                // Permanent deletion removes all contents recursively; the recycle-bin path goes
                // through Visual Basic's FileSystem, which may show an error dialog.
                if (DeletePermanently)
                    Directory.Delete(folder.FullPath, true);
                else
                    FileSystem.DeleteDirectory(folder.FullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                // The tree changes only after the disk operation succeeds, since a failure skips
                // to the catch.
                if (folder.Parent != null)
                    folder.Parent.RemoveChild(folder);
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.DeleteDirectory, folder);
            }
        }

        public override void DeleteFile(FSFile file, bool retry = true)
        {
            try
            {
                if (DeletePermanently)
                    File.Delete(file.FullPath);
                else
                    FileSystem.DeleteFile(file.FullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                if (file.Parent != null)
                    file.Parent.RemoveChild(file);
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.DeleteFile, file);
            }
        }

        public override void RenameDir(FSDirectory folder, string newName, bool retry = true)
        {
            if (folder.Name == newName)
                return;
            // The new path is built beside the old one: C:\Data\Old\ renamed to "New" gives
            // C:\Data\New.
            string newPath = Path.Combine(Path.GetDirectoryName(folder.FullPath.TrimEnd(Path.DirectorySeparatorChar)), newName);
            if (Directory.Exists(newPath) || File.Exists(newPath))
                throw new FileAlreadyExistsException("File already exists", Site, folder);
            try
            {
                Directory.Move(folder.FullPath, newPath);
                // Only this element's FullPath and Name are updated; children already listed keep
                // the paths they had.
                folder.FullPath = newPath;
                folder.Name = newName;
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.RenameDirectory, folder);
            }
        }

        public override void RenameFile(FSFile file, string newName, bool retry = true)
        {
            if (file.Name == newName)
                return;
            // FolderPath is joined without a separator, so it must end with one: C:\Data\ and
            // b.txt give C:\Data\b.txt.
            string newPath = file.FolderPath + newName;
            if (Directory.Exists(newPath) || File.Exists(newPath))
                throw new FileAlreadyExistsException("File already exists", Site, file);
            try
            {
                File.Move(file.FullPath, newPath);
                file.FullPath = newPath;
                file.Name = newName;
                // The extension is recomputed because the new name may change it.
                file.Extension = Utils.GetExtension(file.Name);
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.RenameFile, file);
            }
        }

        /// <summary>
        /// On the same drive the folder is moved; between drives it is copied, then deleted when asked.
        /// </summary>
        public override void MoveDir(FSDirectory folder, FSDirectory newFolder, bool delete = true, bool sameDrive = true, bool retry = true)
        {
            // The folder keeps its name under the new parent; moving it onto its current location
            // does nothing.
            string newPath = Path.Combine(newFolder.FullPath, folder.Name);
            if (folder.FullPath == newPath)
                return;
            try
            {
                // Directory.Move is used only when moving within one drive; across drives, or when
                // the source is kept, the tree is copied and the source deleted only if delete is
                // set.
                if (sameDrive && delete)
                    Directory.Move(folder.FullPath, newPath);
                else
                {
                    FileSystem.CopyDirectory(folder.FullPath, newPath);
                    if (delete)
                        Directory.Delete(folder.FullPath, true);
                }
                // When delete is false the element now points at the copy, not the original.
                folder.FullPath = newPath;
                folder.Parent = newFolder;
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.MoveDirectory, folder);
            }
        }

        public override void MoveFile(FSFile file, FSDirectory newFolder, bool delete = true, string newFileName = null, bool retry = true)
        {
            // newFileName renames the file during the move; null or empty keeps its current name.
            string newPath = Path.Combine(newFolder.FullPath, string.IsNullOrEmpty(newFileName) ? file.Name : newFileName);
            if (file.FullPath == newPath)
                return;
            try
            {
                // When delete is false this is a copy; both File.Move and File.Copy throw if the
                // target exists, and that error goes to ThrowException.
                if (delete)
                    File.Move(file.FullPath, newPath);
                else
                    File.Copy(file.FullPath, newPath);
                file.FullPath = newPath;
                // The name is read back from the new path so it matches any new file name given.
                file.Name = Path.GetFileName(newPath);
                file.Parent = newFolder;
            }
            catch (Exception ex)
            {
                ThrowException(ex, ExceptionMethod.MoveFile, file);
            }
        }

        public override void SetPermissions(FSElement element, string mode, bool retry = true)
        {
            // Unix modes have no meaning on a Windows drive.
        }

        public override void ExecuteCommand(string command)
        {
            // Local drives run no commands.
            throw new NotSupportedException();
        }

        public override bool DirectoryExists(FSDirectory folder)
        {
            return Directory.Exists(folder.FullPath);
        }

        public override FSElement GetLinkTarget(FSElement element)
        {
            // Link targets aren't resolved locally, so the answer is always null.
            return null;
        }

        public override Transfer PrepareSend(FSElement element)
        {
            // Sending reads the local file and receiving writes it, which is why Download and
            // Upload are paired this way.
            return new LocalDriveTransfer(this, element, TransferType.Download);
        }

        public override Transfer PrepareReceive(FSElement element)
        {
            return new LocalDriveTransfer(this, element, TransferType.Upload);
        }

        public override void EndSend(Transfer transfer)
        {
            // Closing flushes and disposes the file stream.
            transfer.Close();
        }

        public override void EndReceive(Transfer transfer)
        {
            transfer.Close();
        }

        public override PooledConnection GetPooledConnection()
        {
            // Each call wraps this same connector, which is why releasing and disconnecting pooled
            // connections need no work.
            return new PooledLocalConnection(this);
        }

        public override void ReleasePooledConnection(PooledConnection connection)
        {
        }

        public override void DisconnectPooledConnection(int connectionsToReleaseCount = 1)
        {
        }

        /// <summary>
        /// Local drives need no connection of their own: the pool lends the connector itself.
        /// </summary>
        private class PooledLocalConnection : PooledConnection
        {
            public PooledLocalConnection(LocalDriveConnector connector)
                : base(connector)
            {
            }
        }
    }
}
