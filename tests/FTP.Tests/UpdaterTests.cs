/*
 * Tests the app updater against an appcast feed served by a LocalHttpServer, and tests the two
 * configuration stores it can keep its settings in. OffersAnUpdate prepares Settings.Default,
 * starts an Updater with a SteedConfiguration and reports whether UpdateDetected fired before
 * CheckProcessFinished. The feed's items differ by version and target system, and the tests vary
 * them to see which one is offered. The Settings collection keeps these tests from running in
 * parallel with others that change Settings.Default.
 */
using System;
using System.Text;
using System.Threading;
using FTP.Configuration;
using FTP.Properties;
using SybeTra.AppUpdater;
using SybeTra.AppUpdater.AppCast;
using Xunit;

namespace FTP.Tests
{
    [Collection("Settings")]
    public class UpdaterTests
    {
        /// <summary>
        /// Four items: two win builds (1.5.0, and 2.1.0 with release notes), a win64 build at 9.0.0
        /// and an item with no os at 8.0.0.
        /// </summary>
        private const string AppCast = @"<rss version=""2.0"" xmlns:sparkle=""http://www.andymatuschak.org/xml-namespaces/sparkle""><channel>
<item><title>old</title><sparkle:enclosure url=""http://127.0.0.1/old.msi"" sparkle:version=""1.5.0"" sparkle:os=""win"" /></item>
<item><title>64 only</title><sparkle:enclosure url=""http://127.0.0.1/new64.msi"" sparkle:version=""9.0.0"" sparkle:os=""win64"" /></item>
<item><title>no os</title><sparkle:enclosure url=""http://127.0.0.1/any.msi"" sparkle:version=""8.0.0"" /></item>
<item><title>new</title><sparkle:releaseNotesLink>http://127.0.0.1/notes</sparkle:releaseNotesLink><sparkle:enclosure url=""http://127.0.0.1/new.msi"" sparkle:version=""2.1.0"" sparkle:os=""win"" /></item>
</channel></rss>";

        private static LocalHttpServer ServeFeed(string appCast = AppCast)
        {
            // Every request gets the feed, whatever its path.
            return new LocalHttpServer(c =>
            {
                byte[] body = Encoding.UTF8.GetBytes(appCast);
                c.Response.OutputStream.Write(body, 0, body.Length);
            });
        }

        /// <summary>
        /// Starts the updater as MainWindowViewModel does on a later launch with checks on, and
        /// tells whether it found an update to offer (Steed is version 1.0.0.0).
        /// </summary>
        private static bool OffersAnUpdate(string appCast, string versionToSkip)
        {
            Settings.Default.DidRunOnce = true;
            Settings.Default.CheckForUpdate = true;
            Settings.Default.SkipThisVersion = versionToSkip;
            // LastCheckTime starts at MinValue so the assertion below can tell that the check
            // stored a new time.
            Settings.Default.LastCheckTime = DateTime.MinValue;
            string steed = typeof(SteedConfiguration).Assembly.Location;
            using (var server = ServeFeed(appCast))
            using (var detected = new ManualResetEvent(false))
            using (var finished = new ManualResetEvent(false))
            {
                var updater = new Updater(server.Url + "appcast.xml", steed, ConfigurationType.Custom);
                updater.Configuration = new SteedConfiguration(steed);
                updater.AllowAskForUpdate = false;
                updater.UpdateDetected += sender => detected.Set();
                updater.CheckProcessFinished += sender => finished.Set();
                updater.Start(-1);

                // WaitAny returns the lowest index among signalled handles, so 0 means an update
                // was detected even if the check also finished. A timeout fails the test.
                int signalled = WaitHandle.WaitAny(new WaitHandle[] { detected, finished }, TimeSpan.FromSeconds(30));
                Assert.NotEqual(WaitHandle.WaitTimeout, signalled);
                Assert.NotEqual(DateTime.MinValue, Settings.Default.LastCheckTime);
                return signalled == 0;
            }
        }

        [Fact]
        public void ANewerVersionForThisSystemIsOffered()
        {
            Assert.True(OffersAnUpdate(AppCast, ""));
        }

        [Theory]
        [InlineData("1.0.0.0", "")]
        [InlineData("2.1.0", "2.1.0")]
        public void NoUpdateIsOfferedForTheSameSkippedOrOtherSystemVersion(string win32Version, string versionToSkip)
        {
            // Newer items stay in the feed for win64 (9.0.0) and for no system (8.0.0); this
            // updater asks for the 32-bit installer.
            string appCast = AppCast.Replace("1.5.0", "0.1").Replace("2.1.0", win32Version);
            Assert.False(OffersAnUpdate(appCast, versionToSkip));
        }

        [Fact]
        public void FeedGivesTheNewestItemForTheRequestedSystemOnly()
        {
            using (var server = ServeFeed())
            {
                var feed = new Feed(server.Url + "appcast.xml");
                // Win32 gets 2.1.0 rather than the 8.0.0 item without os, so an item must name the
                // system to count; Win64 gets 9.0.0.
                Item win32 = feed.GetLastVersion(SupportedOS.Win32);
                Assert.Equal("2.1.0", win32.Version);
                Assert.Equal("http://127.0.0.1/new.msi", win32.DownloadLink);
                Assert.Equal("http://127.0.0.1/notes", win32.ReleaseNotesLink);
                Assert.Equal("9.0.0", feed.GetLastVersion(SupportedOS.Win64).Version);
            }
        }

        [Theory]
        [InlineData(ConfigurationType.Settings)]
        [InlineData(ConfigurationType.Registery)]
        public void ConfigurationKeepsItsValues(ConfigurationType type)
        {
            string assembly = typeof(UpdaterTests).Assembly.Location;
            // Each call builds a new configuration object, so every value read back comes from the
            // store, not from an earlier instance.
            Func<IConfiguration> open = () => type == ConfigurationType.Settings ? (IConfiguration)new SettingsConfiguration(assembly) : new RegistryConfiguration(assembly);
            open().SetVersionToSkip("4.2");
            open().SetCheckForUpdate(false);
            open().SetDidRunOnce(true);
            IConfiguration reloaded = open();
            Assert.Equal("4.2", reloaded.SkipThisVersion);
            Assert.False(reloaded.CheckForUpdate);
            Assert.True(reloaded.DidRunOnce);
            // A setter on the reloaded instance is written through at once: a fresh instance sees
            // the change without any save call.
            reloaded.SetCheckForUpdate(true);
            Assert.True(open().CheckForUpdate);
        }
    }
}
