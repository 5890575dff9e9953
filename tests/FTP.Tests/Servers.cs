using System;
using System.IO;
using FTP.Data;

namespace FTP.Tests
{
    /// <summary>The local servers that .ci/run starts on 127.0.0.1 for the connector tests.</summary>
    public static class Servers
    {
        public const string Moto = "http://127.0.0.1:5000";
        public const int Ftp = 2121;
        public const int Sftp = 2222;
        public const string Azurite = "http://{0}.blob.localhost:11000";
        public const string AzuriteAccount = "devstoreaccount1";
        public const string AzuriteKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        /// <summary>The folder .ci/run gives the FTP and SFTP test accounts, with the key files beside it.</summary>
        public static readonly string Home = Environment.GetEnvironmentVariable("STEED_TEST_HOME") ?? "/tmp/steed-servers";

        public static FSFolder Folder(string path)
        {
            return new FSFolder(path.Substring(path.TrimEnd('/').LastIndexOf('/') + 1), path);
        }

        public static string NewName()
        {
            return "steed-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        public static string LocalFile(string name, byte[] content)
        {
            string path = Path.Combine(LocalRepositoryTests.NewFolder(), name);
            File.WriteAllBytes(path, content);
            return path;
        }
    }
}
