using System;
using System.Text;
using SybeTra.AppUpdater;
using SybeTra.AppUpdater.AppCast;
using Xunit;

namespace FTP.Tests
{
    public class UpdaterTests
    {
        private const string AppCast = @"<rss version=""2.0"" xmlns:sparkle=""http://www.andymatuschak.org/xml-namespaces/sparkle""><channel>
<item><title>old</title><sparkle:enclosure url=""http://127.0.0.1/old.msi"" sparkle:version=""1.5.0"" sparkle:os=""win"" /></item>
<item><title>64 only</title><sparkle:enclosure url=""http://127.0.0.1/new64.msi"" sparkle:version=""9.0.0"" sparkle:os=""win64"" /></item>
<item><title>no os</title><sparkle:enclosure url=""http://127.0.0.1/any.msi"" sparkle:version=""8.0.0"" /></item>
<item><title>new</title><sparkle:releaseNotesLink>http://127.0.0.1/notes</sparkle:releaseNotesLink><sparkle:enclosure url=""http://127.0.0.1/new.msi"" sparkle:version=""2.1.0"" sparkle:os=""win"" /></item>
</channel></rss>";

        private static LocalHttpServer ServeFeed()
        {
            return new LocalHttpServer(c =>
            {
                byte[] body = Encoding.UTF8.GetBytes(AppCast);
                c.Response.OutputStream.Write(body, 0, body.Length);
            });
        }

        [Fact]
        public void FeedGivesTheNewestItemForTheRequestedSystemOnly()
        {
            using (var server = ServeFeed())
            {
                var feed = new Feed(server.Url + "appcast.xml");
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
            Func<IConfiguration> open = () => type == ConfigurationType.Settings ? (IConfiguration)new SettingsConfiguration(assembly) : new RegistryConfiguration(assembly);
            open().SetVersionToSkip("4.2");
            open().SetCheckForUpdate(false);
            open().SetDidRunOnce(true);
            IConfiguration reloaded = open();
            Assert.Equal("4.2", reloaded.SkipThisVersion);
            Assert.False(reloaded.CheckForUpdate);
            Assert.True(reloaded.DidRunOnce);
            reloaded.SetCheckForUpdate(true);
            Assert.True(open().CheckForUpdate);
        }
    }
}
