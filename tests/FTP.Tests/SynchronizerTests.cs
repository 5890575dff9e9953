/*
 * Tests the bookmark synchronizer in two setups: OneDrive, SkyDrive and Dropbox clients pointed at
 * a local CloudServer, and an in-memory Service for outcomes that server cannot produce. A test
 * opens a fresh local repository, stores tokens in Settings, syncs, then opens a second repository
 * and syncs again to see what came back. Sync subscribes to the Synchronizer singleton's events,
 * waits for success or failure, and checks which progress events fired and in what order. The
 * Settings collection keeps these tests from running in parallel with others that change
 * Settings.Default.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using CloudStandIn;
using FTP.Managers;
using FTP.Properties;
using Xunit;

namespace FTP.Tests
{
    [Collection("Settings")]
    public class SynchronizerTests
    {
        /// <summary>
        /// The static initializer runs once, before the class is first used. The base URLs it sets
        /// are static on the service classes, so every service built afterwards talks to this
        /// server.
        /// </summary>
        private static readonly CloudServer Cloud = StartCloud();

        private static CloudServer StartCloud()
        {
            // The server's port is one above the port a throwaway LocalHttpServer was given.
            var server = new CloudServer(new LocalHttpServer(c => { }).Port + 1);
            server.Start();
            OneDriveService.ApiBaseUrl = server.BaseUrl + "/onedrive";
            OneDriveService.AuthBaseUrl = server.BaseUrl + "/live";
            SkyDriveService.ApiBaseUrl = server.BaseUrl + "/skydrive";
            SkyDriveService.AuthBaseUrl = server.BaseUrl + "/oauth";
            DropboxService.ApiBaseUrl = DropboxService.ContentBaseUrl = DropboxService.AuthBaseUrl = server.BaseUrl + "/dropbox";
            return server;
        }

        /// <summary>
        /// Signs in as the preferences do: the sign-in page sends back a code, which buys the tokens
        /// that are kept in the settings.
        /// </summary>
        private static void SignIn(string identifier)
        {
            Service service = ServiceFactory.ForIdentifier(identifier);
            var request = (HttpWebRequest)WebRequest.Create(service.ServiceTokenUrl);
            // Redirects are not followed, so the code can be read from the Location header.
            // Everything after the first code= is taken, so a parameter after the code would end
            // up inside it, and a redirect without code= throws.
            request.AllowAutoRedirect = false;
            string code;
            using (var response = request.GetResponse())
                code = response.Headers["Location"].Split(new[] { "code=" }, StringSplitOptions.None)[1];
            // AccessCode is looked up on the concrete type the factory returned and set by
            // reflection, then exchanged for tokens.
            service.GetType().GetProperty("AccessCode").SetValue(service, code);
            service.RequestAccessToken();
            Settings.Default.BackupServiceIdentifier = service.Identifier;
            Settings.Default.BackupBookmarksUserToken = service.AccessToken;
            Settings.Default.BackupBookmarksUserSecret = service.AccessSecret;
            Settings.Default.OAuthVersion = 2;
            // Saving lets Saved build its service from these stored values alone.
            Settings.Default.Save();
        }

        /// <summary>A new service from the saved settings, as the site manager builds one for each sync.</summary>
        private static Service Saved()
        {
            Service service = ServiceFactory.ForIdentifier(Settings.Default.BackupServiceIdentifier);
            service.Connect(Settings.Default.BackupBookmarksUserToken, Settings.Default.BackupBookmarksUserSecret);
            return service;
        }

        private static bool Sync(Service service, params string[] events)
        {
            var done = new ManualResetEventSlim();
            bool succeeded = false;
            var seen = new System.Collections.Generic.List<string>();
            EventHandler started = (s, e) => seen.Add("started"), retrieved = (s, e) => seen.Add("retrieved");
            // Either outcome releases the wait, but only Synchronized sets succeeded, which is
            // read after Wait returns.
            EventHandler synchronized = (s, e) => { succeeded = true; done.Set(); }, failed = (s, e) => done.Set();
            Synchronizer.Instance.SynchronizationStarted += started;
            Synchronizer.Instance.RetrievedOnlineRepository += retrieved;
            Synchronizer.Instance.Synchronized += synchronized;
            Synchronizer.Instance.SynchronizationFailed += failed;
            Synchronizer.Instance.Sync(service);
            // After at most twenty seconds the handlers are removed, so later syncs on the
            // singleton do not record into this list.
            Assert.True(done.Wait(20000), "the synchronization did not end");
            Synchronizer.Instance.SynchronizationStarted -= started;
            Synchronizer.Instance.RetrievedOnlineRepository -= retrieved;
            Synchronizer.Instance.Synchronized -= synchronized;
            Synchronizer.Instance.SynchronizationFailed -= failed;
            // Only started and retrieved are recorded, so events lists the progress expected
            // before the outcome, in order.
            Assert.Equal(events, seen);
            return succeeded;
        }

        [Theory]
        [InlineData("onedrive")]
        [InlineData("skydrive")]
        [InlineData("dropbox")]
        public void BookmarksGoOnlineAndReachASecondClient(string identifier)
        {
            var first = LocalRepositoryTests.Open(LocalRepositoryTests.NewFolder());
            var group = new Group("Work " + identifier);
            first.AddGroup(group);
            first.AddSite(new Site("server", "ftp.example.org", 21, "bob", "pw", null, null), group);
            first.Save();
            // The singleton keeps IsInSync from test to test, so it is cleared before this test's
            // first sync.
            Synchronizer.Instance.IsInSync = false;
            SignIn(identifier);
            // The first sync uploads the saved group and site. The second repository starts empty
            // and gets them from the same online file, with the password intact.
            Assert.True(Sync(Saved(), "started", "retrieved"));

            var second = LocalRepositoryTests.Open(LocalRepositoryTests.NewFolder());
            Assert.True(Sync(Saved(), "started", "retrieved"));
            Site site = second.GetGroups().Single(g => g.Name == "Work " + identifier).Sites.Single();
            Assert.Equal("pw", site.Password);
            // The synced repository records a save dated today in UTC.
            Assert.Equal(second.LastSavedDate.Date, DateTime.UtcNow.Date);
        }

        /// <summary>An online file kept in memory, for outcomes the cloud stand-in has no call for.</summary>
        private class MemoryService : Service
        {
            /// <summary>
            /// GetFile returns null until the first SetFile stores an upload.
            /// </summary>
            public byte[] File;
            public bool Refuses;
            public override string DisplayName { get { return "Memory"; } }
            public override string Identifier { get { return "memory"; } }
            public override string ServiceTokenUrl { get { return null; } }
            public override string AccessToken { get; set; }
            public override string AccessSecret { get; set; }
            public override void Connect(string token, string secret) { }
            public override void RequestToken() { }
            public override void RequestAccessToken() { }
            public override byte[] GetFile() { return File; }

            public override void SetFile(byte[] fileData)
            {
                // Refuses makes every upload fail with a WebException and leaves File unchanged.
                if (Refuses)
                    throw new WebException("refused");
                File = fileData;
            }
        }

        [Fact]
        public void AMissingOnlineFileMergesNothingFetchedBeforeAndAFailedUploadFails()
        {
            var first = LocalRepositoryTests.Open(LocalRepositoryTests.NewFolder());
            first.AddGroup(new Group("Fetched before"));
            first.Save();
            Synchronizer.Instance.IsInSync = false;
            var online = new MemoryService();
            // The first sync finds no online file and uploads the local groups; the second reads
            // that upload back from the same service.
            Assert.True(Sync(online, "started", "retrieved"));
            Assert.True(Sync(online, "started", "retrieved"));

            var second = LocalRepositoryTests.Open(LocalRepositoryTests.NewFolder());
            var empty = new MemoryService();
            // A fresh repository synced with an empty service must not receive the group fetched
            // earlier through another service, either locally or in what it uploads.
            Assert.True(Sync(empty, "started", "retrieved"));
            Assert.DoesNotContain(second.GetGroups(), g => g.Name == "Fetched before");
            Assert.DoesNotContain("Fetched before", System.Text.Encoding.UTF8.GetString(empty.File));

            // A refused upload still produces started and retrieved, so retrieval comes before the
            // upload, and the failure ends the run with SynchronizationFailed.
            Assert.False(Sync(new MemoryService { Refuses = true }, "started", "retrieved"));
        }

        [Theory]
        [InlineData("onedrive")]
        [InlineData("dropbox")]
        public void RefusedTokenFailsTheSynchronization(string identifier)
        {
            LocalRepositoryTests.Open(LocalRepositoryTests.NewFolder());
            Service service = ServiceFactory.ForIdentifier(identifier);
            // With tokens the server refuses, only started is seen, so the sync fails before the
            // online file is retrieved.
            service.Connect("unknown", "unknown");
            Assert.False(Sync(service, "started"));
        }
    }
}
