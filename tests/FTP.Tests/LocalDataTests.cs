/*
 * Drives the local-disk connector and the transfer queue against temporary folders. Connect gives
 * each test a connector rooted in its own folder, with permanent deletion turned on. Copies run
 * through a TransferRun between two such connectors. The tests check the disk for folder trees,
 * conflicts and how each was resolved, and cancellation.
 */
using System.IO;
using System.Linq;
using FTP.Data;
using FTP.Data.Connectors.Exceptions;
using FTP.Data.TransmissionManager;
using FTP.Managers;
using Xunit;

namespace FTP.Tests
{
    public class LocalDataTests
    {
        internal static Connector Connect(string folder)
        {
            Connector connector = ProtocolFactory.ForName("local").Connector;
            // Set before Connect, so every delete in these tests is permanent.
            connector.DeletePermanently = true;
            connector.Connect(new Site { LocalDir = folder });
            return connector;
        }

        private static FSFolder Folder(string path)
        {
            // The name is the last path segment, matching what a listing would give.
            return new FSFolder(Path.GetFileName(path), path);
        }

        [Fact]
        public void LocalConnectorListsAndEditsTheTree()
        {
            string root = LocalRepositoryTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            File.WriteAllText(Path.Combine(root, "a", "b", "deep.txt"), "x");
            File.WriteAllText(Path.Combine(root, "top.txt"), "hello");
            Connector connector = Connect(root);

            FSDirectory pwd = connector.GetWorkingDirectory();
            Assert.Equal(root, pwd.FullPath);
            Assert.Equal(new[] { "a", "top.txt" }, pwd.Childs.Select(c => c.Name).OrderBy(n => n));
            // top.txt is the only file at the root, and "hello" is 5 bytes.
            Assert.Equal(5, pwd.Childs.OfType<FSFile>().Single().Size);
            var tree = Folder(Path.Combine(root, "a"));
            // The true argument makes the retrieval recursive, so deep.txt under a/b is filled in
            // too.
            connector.RetrieveChilds(tree, true);
            Assert.Equal("deep.txt", ((FSDirectory)tree.Childs.Single()).Childs.Single().Name);
            Assert.Equal(root, connector.RetrieveParent(tree, false).FullPath);

            var created = Folder(Path.Combine(root, "new"));
            connector.CreateDir(created);
            Assert.True(Directory.Exists(created.FullPath));
            // A second create of an existing folder raises this error instead of succeeding
            // silently.
            Assert.Throws<FileAlreadyExistsException>(() => connector.CreateDir(Folder(created.FullPath)));
            var file = new FSFile("empty.txt", Path.Combine(root, "empty.txt"));
            connector.CreateFile(file);
            connector.RenameFile(file, "renamed.txt");
            Assert.True(File.Exists(Path.Combine(root, "renamed.txt")));
            // file still refers to the renamed entry, so the rename must have updated its path for
            // this move to work.
            connector.MoveFile(file, created);
            Assert.True(File.Exists(Path.Combine(created.FullPath, "renamed.txt")));
            // The rename and then the move both act on the same created object, ending at
            // a/moved/renamed.txt.
            connector.RenameDir(created, "moved");
            connector.MoveDir(created, tree);
            Assert.True(File.Exists(Path.Combine(root, "a", "moved", "renamed.txt")));
            // The folder still holds renamed.txt, so this delete has to remove its contents as
            // well.
            connector.DeleteDir(created);
            // pwd.Childs is the listing taken before the edits, which still includes top.txt.
            connector.DeleteFile((FSFile)pwd.Childs.Single(c => c.Name == "top.txt"));
            connector.List();
            Assert.Equal(new[] { "a" }, connector.GetWorkingDirectory().Childs.Select(c => c.Name));
            // After the moved folder is deleted, only b is left inside a.
            Assert.Equal(new[] { "b" }, Directory.GetFileSystemEntries(Path.Combine(root, "a")).Select(Path.GetFileName));
        }

        private static string[] Tree(string folder)
        {
            // Strips the root prefix so trees under different roots compare equal; each entry
            // keeps its leading separator, and sorting makes the order independent of the file
            // system.
            return Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories).Select(p => p.Substring(folder.Length)).OrderBy(p => p).ToArray();
        }

        [Fact]
        public void QueuedFolderCopyCompletesWithItsEvents()
        {
            string source = LocalRepositoryTests.NewFolder(), target = LocalRepositoryTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "docs", "sub"));
            File.WriteAllBytes(Path.Combine(source, "docs", "one.bin"), Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());
            File.WriteAllText(Path.Combine(source, "docs", "sub", "two.txt"), "two");
            Connector left = Connect(source), right = Connect(target);

            // Copying the docs folder into an empty target recreates target/docs, so no conflict
            // is expected.
            var run = new TransferRun().Add(left, Folder(Path.Combine(source, "docs")), right, Folder(target));
            Assert.Empty(run.Conflicts);
            run.WaitComplete();

            // The source holds only docs, so its whole tree must equal the target's.
            Assert.Equal(Tree(Path.Combine(source)), Tree(target));
            Assert.Equal(File.ReadAllBytes(Path.Combine(source, "docs", "one.bin")), File.ReadAllBytes(Path.Combine(target, "docs", "one.bin")));
            // The run must have reported every one of these stages; the name is passed as the
            // failure message.
            foreach (string name in new[] { "added", "started", "data", "finished", "complete" })
                Assert.True(run.Saw(name), name);
        }

        [Fact]
        public void FileShortenedAfterListingIsCopiedAsItIsNow()
        {
            string source = LocalRepositoryTests.NewFolder(), target = LocalRepositoryTests.NewFolder();
            File.WriteAllText(Path.Combine(source, "log.txt"), "a longer text");
            // Listed at 13 bytes, then rewritten to 5 bytes before the copy starts.
            FSFile listed = FSFile.FromLocalFile(Path.Combine(source, "log.txt"));
            File.WriteAllText(Path.Combine(source, "log.txt"), "short");

            new TransferRun().Add(Connect(source), listed, Connect(target), Folder(target)).WaitComplete();
            // The copy takes the file as it is now, not the size recorded when it was listed.
            Assert.Equal("short", File.ReadAllText(Path.Combine(target, "log.txt")));
        }

        [Theory]
        [InlineData(ConflictAction.Overwrite, "new", "docs/a.txt")]
        [InlineData(ConflictAction.Rename, "old", "docs/a (2).txt")]
        [InlineData(ConflictAction.Skip, "old", null)]
        public void FileConflictIsReportedAndResolved(ConflictAction action, string expected, string newFile)
        {
            string source = LocalRepositoryTests.NewFolder(), target = LocalRepositoryTests.NewFolder();
            File.WriteAllText(Path.Combine(source, "a.txt"), "new");
            Directory.CreateDirectory(Path.Combine(target, "docs"));
            File.WriteAllText(Path.Combine(target, "docs", "a.txt"), "old");
            Connector left = Connect(source), right = Connect(target);

            var run = new TransferRun().Add(left, FSFile.FromLocalFile(Path.Combine(source, "a.txt")), right, Folder(Path.Combine(target, "docs")));
            FileTransmission conflict = run.Conflicts.Single();
            Assert.Equal(Path.Combine(target, "docs", "a.txt"), conflict.DestinationPath.FullPath);
            run.Manager.ResolveTransferConflict(conflict, action, false);
            // With Skip the test does not wait for completion; it sleeps 1.5 s before checking
            // that nothing changed.
            if (action != ConflictAction.Skip)
                run.WaitComplete();
            else
                System.Threading.Thread.Sleep(1500);

            Assert.Equal(expected, File.ReadAllText(Path.Combine(target, "docs", "a.txt")));
            if (newFile != null)
                Assert.Equal("new", File.ReadAllText(Path.Combine(target, newFile)));
            Assert.Equal(newFile == "docs/a (2).txt" ? 2 : 1, Directory.GetFiles(Path.Combine(target, "docs")).Length);
        }

        [Fact]
        public void FolderConflictMergesIntoTheExistingFolder()
        {
            string source = LocalRepositoryTests.NewFolder(), target = LocalRepositoryTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "docs"));
            File.WriteAllText(Path.Combine(source, "docs", "b.txt"), "b");
            Directory.CreateDirectory(Path.Combine(target, "docs"));
            File.WriteAllText(Path.Combine(target, "docs", "keep.txt"), "keep");
            Connector left = Connect(source), right = Connect(target);

            var run = new TransferRun().Add(left, Folder(Path.Combine(source, "docs")), right, Folder(target));
            FileTransmission conflict = run.Conflicts.Single();
            // A folder copy onto an existing folder raises one conflict for the folder itself, not
            // one for each file in it.
            Assert.IsType<FSFolder>(conflict.SourcePath);
            run.Manager.ResolveTransferConflict(conflict, ConflictAction.MergeFolder, false);
            run.WaitComplete();
            Assert.Equal(new[] { "b.txt", "keep.txt" }, Directory.GetFiles(Path.Combine(target, "docs")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void CancelStopsTheQueueAndRemovesThePartFile()
        {
            string source = LocalRepositoryTests.NewFolder(), target = LocalRepositoryTests.NewFolder();
            // One MiB gives the copy several data events, so it can be paused partway through.
            File.WriteAllBytes(Path.Combine(source, "big.bin"), new byte[1024 * 1024]);
            Connector left = Connect(source), right = Connect(target);
            var run = new TransferRun();
            var paused = new System.Threading.ManualResetEventSlim();
            run.Manager.TransfersAdded += (s, e) =>
            {
                FileTransmission transfer = e.Transmissions.Single();
                // Pauses at the first data event, so cancellation meets a transfer that has
                // already written part of the file.
                transfer.DataTransferred += (s2, e2) => { transfer.Pause(); paused.Set(); };
            };

            run.Add(left, FSFile.FromLocalFile(Path.Combine(source, "big.bin")), right, Folder(target));
            Assert.True(paused.Wait(10000));
            // A paused transfer still counts as transferring.
            Assert.True(run.Manager.IsTransferring());
            run.Manager.CancelAllAndStop();

            Assert.False(run.Manager.IsTransferring());
            // Polls for up to 50 × 100 ms = 5 s for the destination file to be removed.
            for (int i = 0; i < 50 && File.Exists(Path.Combine(target, "big.bin")); i++)
                System.Threading.Thread.Sleep(100);
            Assert.False(File.Exists(Path.Combine(target, "big.bin")));
        }
    }
}
