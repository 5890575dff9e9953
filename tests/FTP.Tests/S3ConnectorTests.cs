/*
 * Runs the S3 connector against a local S3-compatible endpoint set through the static
 * S3Connector.ServiceUrl. Top-level folders are buckets, deeper folders and files are object keys,
 * and the results are checked with a separate AmazonS3Client. The tests cover bucket creation and
 * naming rules, upload headers, transfers, rename and move, ACL permissions, and the start folder.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using Amazon.S3;
using FTP.Data;
using FTP.Data.Connectors.Exceptions;
using FTP.Managers;
using Xunit;

namespace FTP.Tests
{
    public class S3ConnectorTests
    {
        private static Connector Connect(string rootDir = null)
        {
            // ServiceUrl is static, so it is set before each connector is created.
            S3Connector.ServiceUrl = Servers.Moto;
            Connector connector = ProtocolFactory.ForName("s3").Connector;
            connector.Connect(new Site { Login = "steed", Password = "secret", Protocol = "s3", RootDir = rootDir });
            return connector;
        }

        [Fact]
        public void BucketsFoldersFilesAndTransfers()
        {
            Connector s3 = Connect();
            string bucket = Servers.NewName(), other = Servers.NewName();
            s3.CreateDir(Servers.Folder("/" + bucket));
            s3.CreateDir(Servers.Folder("/" + other));
            // Uppercase letters, "_" and "!" are not allowed in bucket names, so this create
            // fails.
            Assert.Throws<InvalidBucketNameException>(() => s3.CreateDir(Servers.Folder("/Not_A_Bucket!")));
            s3.List();
            Assert.Contains(bucket, s3.GetWorkingDirectory().Childs.Select(c => c.Name));
            // Creating a bucket that already exists raises the same error as an existing folder.
            Assert.Throws<FileAlreadyExistsException>(() => s3.CreateDir(Servers.Folder("/" + bucket)));

            s3.SetWorkingDirectory(Servers.Folder("/" + bucket));
            s3.CreateDir(Servers.Folder("/" + bucket + "/docs"));
            s3.CreateFile(new FSFile("empty.txt", "/" + bucket + "/empty.txt"));
            s3.List();
            Assert.Equal(new[] { "docs", "empty.txt" }, s3.GetWorkingDirectory().Childs.Select(c => c.Name).OrderBy(n => n));

            // Uploads of .txt files get this Content-Type, which the direct client checks after
            // the transfer.
            s3.UploadHeaders = new BindingList<CloudHeader> { new CloudHeader { Extension = "txt", Type = CloudType.S3, Name = HttpHeader.ContentType, Value = "text/x-steed" } };
            byte[] content = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
            string local = Servers.LocalFile("notes.txt", content);
            Connector disk = ProtocolFactory.ForName("local").Connector;
            disk.Connect(new Site { LocalDir = Path.GetDirectoryName(local) });
            new TransferRun().Add(disk, FSFile.FromLocalFile(local), s3, Servers.Folder("/" + bucket + "/docs")).WaitComplete();
            // Path-style addressing puts the bucket in the URL path, so the local endpoint can
            // serve it.
            var client = new AmazonS3Client("steed", "secret", new AmazonS3Config { ServiceURL = Servers.Moto, ForcePathStyle = true });
            Assert.Equal("text/x-steed", client.GetObjectMetadata(bucket, "docs/notes.txt").Headers.ContentType);

            var docs = Servers.Folder("/" + bucket + "/docs");
            // false lists only the direct children of docs.
            s3.RetrieveChilds(docs, false);
            var remote = (FSFile)docs.Childs.Single();
            Assert.Equal(content.Length, remote.Size);
            string back = LocalRepositoryTests.NewFolder();
            new TransferRun().Add(s3, remote, disk, Servers.Folder(back)).WaitComplete();
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(back, "notes.txt")));

            s3.SetWorkingDirectory(docs);
            s3.RenameFile(remote, "renamed.txt");
            // The move goes to the other bucket's root, so the object's key there is just
            // "renamed.txt".
            s3.MoveFile(remote, Servers.Folder("/" + other));
            Assert.Equal("renamed.txt", client.ListObjects(other).S3Objects.Single().Key);
            // Neither the old key nor the renamed one is left in the first bucket.
            Assert.DoesNotContain(client.ListObjects(bucket).S3Objects, o => o.Key.StartsWith("docs/notes") || o.Key.StartsWith("docs/renamed"));
            s3.DeleteFile(new FSFile("empty.txt", "/" + bucket + "/empty.txt") { Parent = s3.GetRootDirectory() });
            Assert.DoesNotContain(client.ListObjects(bucket).S3Objects, o => o.Key == "empty.txt");

            // Outside the tests no service address replaces the region that a bucket's location names.
            S3Connector.ServiceUrl = null;
            try
            {
                // "EU" maps to eu-west-1, a region code maps to its own region, and an empty
                // location falls back to us-east-1.
                Assert.Equal(Amazon.RegionEndpoint.EUWest1, ((S3Connector)s3).GetS3Client("EU").Config.RegionEndpoint);
                Assert.Equal(Amazon.RegionEndpoint.APSouth1, ((S3Connector)s3).GetS3Client("ap-south-1").Config.RegionEndpoint);
                Assert.Equal(Amazon.RegionEndpoint.USEast1, ((S3Connector)s3).GetS3Client("").Config.RegionEndpoint);
            }
            finally
            {
                // Restored because ServiceUrl is static and the other tests need the local
                // endpoint.
                S3Connector.ServiceUrl = Servers.Moto;
            }
        }

        [Fact]
        public void BucketAclIsReadAndSet()
        {
            Connector s3 = Connect();
            string bucket = Servers.NewName();
            var folder = Servers.Folder("/" + bucket);
            s3.CreateDir(folder);
            s3.List();
            var listed = s3.GetWorkingDirectory().Childs.Single(c => c.Name == bucket);
            // A new bucket can be read by its owner but not by everyone.
            Assert.True(listed.Right.OwnerCanRead);
            Assert.False(listed.Right.AllCanRead);

            listed.Right.AllCanRead = true;
            // The change goes through the same string form that SetPermissions takes for other
            // connectors.
            s3.SetPermissions(listed, listed.Right.ToString());
            s3.List();
            Assert.True(s3.GetWorkingDirectory().Childs.Single(c => c.Name == bucket).Right.AllCanRead);
        }

        [Fact]
        public void ConnectStartsInTheSiteRootFolder()
        {
            Connector s3 = Connect();
            string bucket = Servers.NewName();
            s3.CreateDir(Servers.Folder("/" + bucket));
            s3.SetWorkingDirectory(Servers.Folder("/" + bucket));
            s3.CreateDir(Servers.Folder("/" + bucket + "/" + bucket + "2"));

            // A RootDir without a leading "/" still becomes the absolute start folder
            // "/bucket/bucket2".
            Assert.Equal("/" + bucket + "/" + bucket + "2", Connect(bucket + "/" + bucket + "2").GetWorkingDirectory().FullPath);
        }
    }
}
