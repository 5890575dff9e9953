/*
 * Runs the FTP connector against a local test FTP server whose account root is the ftp folder
 * under Servers.Home, so every remote change can be checked on disk. Each test gets a connector
 * from ProtocolFactory and connects it with a Site built by one helper. Transfers pair the
 * connector with a local one inside a TransferRun and wait for it to finish.
 */
using System.IO;
using System.Linq;
using FTP.Data;
using FTP.Data.Connectors.Events;
using FTP.Data.Connectors.Exceptions;
using FTP.Managers;
using Xunit;

namespace FTP.Tests
{
    public class FtpConnectorTests
    {
        /// <summary>
        /// Defaults to the working account on the test FTP port with no TLS; each test overrides
        /// only the password, port or TLS mode it probes. The host has spaces around it, and these
        /// tests still expect a connection.
        /// </summary>
        private static Site Site(string password = "secret", int port = Servers.Ftp, SslMode ssl = SslMode.None)
        {
            return new Site("local", " 127.0.0.1 ", port, "steed", password, null, null) { Protocol = "ftp", SslMode = ssl };
        }

        [Fact]
        public void ListsEditsAndTransfers()
        {
            Connector ftp = ProtocolFactory.ForName("ftp").Connector;
            ftp.Connect(Site());
            string name = Servers.NewName();
            var folder = Servers.Folder("/" + name);
            ftp.CreateDir(folder);
            ftp.CreateDir(Servers.Folder("/" + name + "/sub"));
            // The folders were created after connecting, so the listing is refreshed before the
            // new name can be found among the children.
            ftp.List();
            Assert.Contains(name, ftp.GetWorkingDirectory().Childs.Select(c => c.Name));

            // 300000 bytes whose values repeat every 251 bytes, so a chunk written at the wrong
            // offset or sent twice shows up as a mismatch.
            byte[] content = Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray();
            string local = Servers.LocalFile("data.bin", content);
            Connector disk = ProtocolFactory.ForName("local").Connector;
            disk.Connect(new Site { LocalDir = Path.GetDirectoryName(local) });
            new TransferRun().Add(disk, FSFile.FromLocalFile(local), ftp, folder).WaitComplete();
            // The upload is checked on the server's own disk, not through the connector that wrote
            // it.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(Servers.Home, "ftp", name, "data.bin")));

            // Downloads of a missing file give their pooled connections back, so the pool still serves the next one.
            for (int i = 0; i < 4; i++)
                Assert.ThrowsAny<System.Exception>(() => ftp.PrepareSend(new FSFile("missing.bin", folder.FullPath + "/missing.bin")));
            // No List call follows, so changing folder has to fill the children itself.
            ftp.SetWorkingDirectory(folder);
            Assert.Equal(new[] { "data.bin", "sub" }, ftp.GetWorkingDirectory().Childs.Select(c => c.Name).OrderBy(n => n));
            var remote = (FSFile)ftp.GetWorkingDirectory().Childs.Single(c => c.Name == "data.bin");
            Assert.Equal(content.Length, remote.Size);
            string back = LocalRepositoryTests.NewFolder();
            new TransferRun().Add(ftp, remote, disk, Servers.Folder(back)).WaitComplete();
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(back, "data.bin")));

            // The permission string keeps its leading type character, but ToUnixString returns
            // only the nine permission characters.
            ftp.SetPermissions(remote, new FSRight("-rw-------").ToString());
            ftp.List();
            Assert.Equal("rw-------", ftp.GetWorkingDirectory().Childs.Single(c => c.Name == "data.bin").Right.ToUnixString());
            // The same remote object is renamed and then moved, so the rename must update its path
            // for the move to find "renamed.bin".
            ftp.RenameFile(remote, "renamed.bin");
            var sub = (FSDirectory)ftp.GetWorkingDirectory().Childs.Single(c => c.Name == "sub");
            ftp.MoveFile(remote, sub);
            Assert.True(File.Exists(Path.Combine(Servers.Home, "ftp", name, "sub", "renamed.bin")));
            // A link in the deleted folder goes; the folder it points to keeps its file.
            string kept = Path.Combine(Servers.Home, "ftp", Servers.NewName());
            Directory.CreateDirectory(kept);
            File.WriteAllText(Path.Combine(kept, "keep.txt"), "keep");
            // Puts a symbolic link inside the folder that points to a folder outside it.
            System.Diagnostics.Process.Start("ln", "-s " + kept + " " + Path.Combine(Servers.Home, "ftp", name, "link")).WaitForExit();
            ftp.SetWorkingDirectory(ftp.GetRootDirectory());
            ftp.DeleteDir((FSDirectory)ftp.GetWorkingDirectory().Childs.Single(c => c.Name == name));
            Assert.False(Directory.Exists(Path.Combine(Servers.Home, "ftp", name)));
            Assert.True(File.Exists(Path.Combine(kept, "keep.txt")));
        }

        [Fact]
        public void ExplicitTlsAsksAboutTheCertificate()
        {
            var ftp = (FtpConnector)ProtocolFactory.ForName("ftp").Connector;
            SslCertificateReceivedEventArgs asked = null;
            // Accepts the certificate in the handler; asked stays null unless the event was raised
            // during Connect.
            ftp.SslCertificateReceived += (s, e) => { asked = e; e.CanTrust = true; e.Handled = true; };
            ftp.Connect(Site(ssl: SslMode.Explicit));
            Assert.NotNull(asked.Certificate);
            Assert.True(ftp.IsConnected);
            Assert.NotNull(ftp.GetWorkingDirectory());
        }

        [Fact]
        public void WrongPasswordAndClosedPortAreReported()
        {
            Assert.Throws<AuthenticationException>(() => ProtocolFactory.ForName("ftp").Connector.Connect(Site("wrong")));
            // Port 2 gives the connection attempt nothing to reach.
            Assert.Throws<UnreachableHostException>(() => ProtocolFactory.ForName("ftp").Connector.Connect(Site(port: 2)));

            // A transfer connection refused at login, with none other to wait for, is reported.
            Site site = Site();
            Connector ftp = ProtocolFactory.ForName("ftp").Connector;
            ftp.Connect(site);
            // The pooled connection logs in again with this same Site object, so changing its
            // password makes that login fail.
            site.Password = "wrong";
            var pooled = System.Threading.Tasks.Task.Run(() => ftp.GetPooledConnection());
            // Wait throws AggregateException only if the task faults; if it were still running
            // after 20 s, Wait would return false and the assertion would fail.
            Assert.Throws<System.AggregateException>(() => pooled.Wait(20000));
        }
    }
}
