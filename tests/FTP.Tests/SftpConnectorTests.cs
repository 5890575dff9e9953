/*
 * Runs the SFTP connector against an SFTP server on this machine, and reads the server's files
 * straight from disk to check each remote change. Each test gets a connector from ProtocolFactory
 * and attaches a HostKeyReceived handler before Connect, because that handler is where an unknown
 * host key is accepted. The tests then cover listing, directory and file edits, transfers through
 * TransferRun, key files and host-key checks.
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
    public class SftpConnectorTests
    {
        /// <summary>
        /// Builds a Site for the local server on the Servers.Sftp port, for the user whose home
        /// paths appear below. The password can be overridden, and Protocol is set so the site is
        /// handled as SFTP.
        /// </summary>
        private static Site Site(string password = "secret")
        {
            return new Site("local", "localhost", Servers.Sftp, "steed", password, null, null) { Protocol = "sftp" };
        }

        private static SshConnector Connect(Site site)
        {
            var sftp = (SshConnector)ProtocolFactory.ForName("sftp").Connector;
            // Trusts whatever host key the server offers, so Connect goes on without a stored
            // fingerprint. The wrong-password case also uses this helper, so its failure can only
            // come from authentication.
            sftp.HostKeyReceived += (s, e) => { e.CanTrust = true; e.Handled = true; };
            sftp.Connect(site);
            return sftp;
        }

        [Fact]
        public void ListsEditsAndTransfers()
        {
            HostKeyReceivedEventArgs received = null;
            var sftp = (SshConnector)ProtocolFactory.ForName("sftp").Connector;
            sftp.HostKeyReceived += (s, e) => { received = e; e.CanTrust = true; e.Handled = true; };
            sftp.Connect(Site());
            // The fingerprint must be 16 lowercase hex pairs joined by colons, and right after
            // Connect the working directory is the user's home.
            Assert.Matches("^([0-9a-f]{2}:){15}[0-9a-f]{2}$", received.FingerPrint);
            Assert.Equal("/home/steed", sftp.GetWorkingDirectory().FullPath);

            string name = Servers.NewName();
            var folder = Servers.Folder("/home/steed/" + name);
            sftp.CreateDir(folder);
            sftp.CreateDir(Servers.Folder(folder.FullPath + "/sub"));
            // 200000 bytes cycling through 0 to 252. A period of 253 does not line up with
            // power-of-two buffer sizes, so a chunk written at a wrong offset would change the
            // compared bytes.
            byte[] content = Enumerable.Range(0, 200000).Select(i => (byte)(i % 253)).ToArray();
            string local = Servers.LocalFile("data.bin", content);
            Connector disk = ProtocolFactory.ForName("local").Connector;
            // The local connector is rooted at the folder that holds the source file.
            disk.Connect(new Site { LocalDir = Path.GetDirectoryName(local) });
            new TransferRun().Add(disk, FSFile.FromLocalFile(local), sftp, folder).WaitComplete();
            // The server shares this machine's file system, so the upload is checked by reading
            // the remote path locally.
            Assert.Equal(content, File.ReadAllBytes("/home/steed/" + name + "/data.bin"));

            // Downloads of a missing file give their pooled connections back, so the pool still serves the next one.
            for (int i = 0; i < 4; i++)
                Assert.ThrowsAny<System.Exception>(() => sftp.PrepareSend(new FSFile("missing.bin", folder.FullPath + "/missing.bin")));
            sftp.SetWorkingDirectory(folder);
            // Listing the new working directory yields the FSFile to download; Single throws
            // unless exactly one child has that name.
            var remote = (FSFile)sftp.GetWorkingDirectory().Childs.Single(c => c.Name == "data.bin");
            string back = LocalRepositoryTests.NewFolder();
            new TransferRun().Add(sftp, remote, disk, Servers.Folder(back)).WaitComplete();
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(back, "data.bin")));

            sftp.SetPermissions(remote, new FSRight("-rw-------").ToString());
            // List refreshes the cached children, so the next listing shows the new rights.
            // ToUnixString gives the nine permission letters without the type character.
            sftp.List();
            Assert.Equal("rw-------", sftp.GetWorkingDirectory().Childs.Single(c => c.Name == "data.bin").Right.ToUnixString());
            sftp.RenameFile(remote, "renamed.bin");
            // MoveFile gets the same element after the rename, so the final path sub/renamed.bin
            // confirms both operations.
            sftp.MoveFile(remote, (FSDirectory)sftp.GetWorkingDirectory().Childs.Single(c => c.Name == "sub"));
            Assert.True(File.Exists("/home/steed/" + name + "/sub/renamed.bin"));
            // A link in the deleted folder goes; the folder it points to keeps its file.
            string kept = "/home/steed/" + Servers.NewName();
            sftp.CreateDir(Servers.Folder(kept));
            sftp.SftpClient.WriteAllText(kept + "/keep.txt", "keep");
            sftp.SftpClient.SymbolicLink(kept, "/home/steed/" + name + "/link");
            // The folder is deleted from the root listing, where it appears as a child.
            sftp.SetWorkingDirectory(sftp.GetRootDirectory());
            sftp.DeleteDir((FSDirectory)sftp.GetWorkingDirectory().Childs.Single(c => c.Name == name));
            Assert.False(Directory.Exists("/home/steed/" + name));
            Assert.True(File.Exists(kept + "/keep.txt"));
        }

        [Fact]
        public void PrivateKeysWithAndWithoutPassphrase()
        {
            // An unencrypted key opens without throwing. A key that needs a passphrase makes
            // TryOpenKey throw ConnectorException with the message Empty passphrase.
            SshConnector.TryOpenKey(Path.Combine(Servers.Home, "id_rsa"));
            var needsPassphrase = Assert.Throws<ConnectorException>(() => SshConnector.TryOpenKey(Path.Combine(Servers.Home, "id_rsa_pass")));
            Assert.Equal("Empty passphrase", needsPassphrase.Message);

            // Both connects use a key file with an empty password; the second one also needs
            // Passphrase to unlock its key.
            var site = Site("");
            site.KeyPath = Path.Combine(Servers.Home, "id_rsa");
            Assert.True(Connect(site).IsConnected);
            site.KeyPath = Path.Combine(Servers.Home, "id_rsa_pass");
            site.Passphrase = "passphrase";
            Assert.True(Connect(site).IsConnected);
        }

        [Fact]
        public void KnownFingerprintIsTrustedAndWrongPasswordRefused()
        {
            string fingerprint = null;
            var first = (SshConnector)ProtocolFactory.ForName("sftp").Connector;
            first.HostKeyReceived += (s, e) => { fingerprint = e.FingerPrint; e.CanTrust = true; e.Handled = true; };
            first.Connect(Site());

            var second = (SshConnector)ProtocolFactory.ForName("sftp").Connector;
            // The second connector is given the fingerprint the first one saw. A matching stored
            // fingerprint must skip the HostKeyReceived event, since its handler fails the test.
            second.Configuration = new ConnectorConfiguration { HostFingerPrint = fingerprint };
            second.HostKeyReceived += (s, e) => Assert.Fail("a known key is not asked about");
            second.Connect(Site());
            Assert.True(second.IsConnected);

            // Connect still trusts the host key here, so the refusal has to come from the password
            // and surface as AuthenticationException.
            Assert.Throws<AuthenticationException>(() => Connect(Site("wrong")));
        }
    }
}
