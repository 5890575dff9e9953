using System.IO;
using System.Linq;
using FTP.Data;
using FTP.Data.Connectors.Exceptions;
using FTP.Managers;
using Xunit;

namespace FTP.Tests
{
    public class AzureConnectorTests
    {
        private static Connector Connect(string key = Servers.AzuriteKey)
        {
            AzureConnector.BlobEndpointFormat = Servers.Azurite;
            Connector connector = ProtocolFactory.ForName("azure").Connector;
            connector.Connect(new Site { Login = Servers.AzuriteAccount, Password = key, Protocol = "azure" });
            return connector;
        }

        [Fact]
        public void ContainersFoldersFilesAndTransfers()
        {
            Connector azure = Connect();
            string container = Servers.NewName();
            azure.CreateDir(Servers.Folder("/" + container));
            Assert.Throws<InvalidContainerNameException>(() => azure.CreateDir(Servers.Folder("/Bad_Name")));
            azure.List();
            var listed = azure.GetWorkingDirectory().Childs.Single(c => c.Name == container);
            Assert.True(listed.Right.OwnerCanWrite);

            listed.Right = new FSRight(true, false, false, false, false, false, false, false, false);
            azure.SetPermissions(listed, listed.Right.ToString());
            azure.List();
            Assert.True(azure.GetWorkingDirectory().Childs.Single(c => c.Name == container).Right.OwnerCanRead);

            var folder = Servers.Folder("/" + container);
            azure.SetWorkingDirectory(folder);
            azure.CreateDir(Servers.Folder("/" + container + "/docs"));
            azure.CreateFile(new FSFile("empty.txt", "/" + container + "/empty.txt"));
            azure.List();
            Assert.Equal(new[] { "docs", "empty.txt" }, azure.GetWorkingDirectory().Childs.Select(c => c.Name).OrderBy(n => n));

            byte[] content = Enumerable.Range(0, 150000).Select(i => (byte)(i % 249)).ToArray();
            string local = Servers.LocalFile("data.bin", content);
            Connector disk = ProtocolFactory.ForName("local").Connector;
            disk.Connect(new Site { LocalDir = Path.GetDirectoryName(local) });
            new TransferRun().Add(disk, FSFile.FromLocalFile(local), azure, folder).WaitComplete();
            azure.List();
            var remote = (FSFile)azure.GetWorkingDirectory().Childs.Single(c => c.Name == "data.bin");
            Assert.Equal(content.Length, remote.Size);
            string back = LocalRepositoryTests.NewFolder();
            new TransferRun().Add(azure, remote, disk, Servers.Folder(back)).WaitComplete();
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(back, "data.bin")));

            azure.RenameFile(remote, "renamed.bin");
            azure.MoveFile(remote, (FSDirectory)azure.GetWorkingDirectory().Childs.Single(c => c.Name == "docs"));
            azure.DeleteFile((FSFile)azure.GetWorkingDirectory().Childs.Single(c => c.Name == "empty.txt"));
            azure.List();
            Assert.Equal(new[] { "docs" }, azure.GetWorkingDirectory().Childs.Select(c => c.Name));
            var docs = (FSDirectory)azure.GetWorkingDirectory().Childs.Single();
            azure.RetrieveChilds(docs, false);
            Assert.Contains("renamed.bin", docs.Childs.Select(c => c.Name));

            azure.RenameDir(docs, "papers");
            azure.List();
            var papers = (FSDirectory)azure.GetWorkingDirectory().Childs.Single();
            Assert.Equal("papers", papers.Name);
            azure.RetrieveChilds(papers, false);
            Assert.Contains("renamed.bin", papers.Childs.Select(c => c.Name));

            // A renamed container keeps its blob-level access.
            azure.SetWorkingDirectory(azure.GetRootDirectory());
            azure.List();
            azure.RenameDir((FSDirectory)azure.GetWorkingDirectory().Childs.Single(c => c.Name == container), container + "r");
            azure.List();
            Assert.True(azure.GetWorkingDirectory().Childs.Single(c => c.Name == container + "r").Right.OwnerCanRead);
        }

        [Fact]
        public void MalformedKeyIsAnAuthenticationFailure()
        {
            Assert.Throws<AuthenticationException>(() => Connect("not a key"));
        }
    }
}
