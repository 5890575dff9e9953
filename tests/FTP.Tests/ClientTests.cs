using System;
using System.Linq;
using FTP.Data;
using FTP.Data.TransmissionManager;
using FTP.Managers;
using FTP.Messages;
using FTP.Properties;
using FTP.Shared;
using FTP.ViewModel;
using FTP.ViewModel.Preferences;
using FTP.ViewModel.SiteManager;
using SybeTra.Mvvm.Messenger;
using Xunit;

namespace FTP.Tests
{
    /// <summary>The parts of the client that run without WPF: messages, settings, panes and quick connect.</summary>
    [Collection("Settings")]
    public class ClientTests
    {
        [Fact]
        public void MessagesReachTheirSubscribersUntilTheyUnsubscribe()
        {
            var receiver = new object();
            var other = new object();
            int received = 0, otherReceived = 0;
            MessageAggregator.Default.Subscribe<PreferenceChangedMessage>(receiver, m => received++);
            MessageAggregator.Default.Subscribe<PreferenceChangedMessage>(other, m => otherReceived++);
            MessageAggregator.Default.Subscribe<RefreshBookmarksMessage>(receiver, m => received += 10);

            MessageAggregator.Default.Publish(new PreferenceChangedMessage("ViewHiddenFiles"));
            MessageAggregator.Default.Unsubscribe<PreferenceChangedMessage>(receiver);
            MessageAggregator.Default.Publish(new PreferenceChangedMessage("ViewHiddenFiles"));
            MessageAggregator.Default.Publish(new RefreshBookmarksMessage());
            MessageAggregator.Default.Unsubscribe(receiver);
            MessageAggregator.Default.Unsubscribe(other);
            MessageAggregator.Default.Publish(new RefreshBookmarksMessage());

            Assert.Equal(11, received);
            Assert.Equal(2, otherReceived);
        }

        [Fact]
        public void SettingsAreSavedAndReadBackNullsIncluded()
        {
            Settings.Default.ProxyServer = "proxy.local";
            Settings.Default.ProxyUsername = null;
            Settings.Default.OnUploadConflict = ConflictAutomaticAction.Rename;
            Settings.Default.Save();
            Settings.Default.ProxyServer = "changed";
            Settings.Default.Reload();

            Assert.Equal("proxy.local", Settings.Default.ProxyServer);
            Assert.True(string.IsNullOrEmpty(Settings.Default.ProxyUsername));
            Assert.Equal(ConflictAutomaticAction.Rename, Settings.Default.OnUploadConflict);
        }

        [Fact]
        public void AConnectionPairsTheSiteConnectorWithTheLocalOneAndLogsItsTranscript()
        {
            var site = new Site("local", "127.0.0.1", Servers.Ftp, "steed", "secret", null, null) { Protocol = "ftp" };
            var connection = new Connection(null, site, new FileTransmissionManager(), new CopyPasteManager());
            Assert.Same(connection.LocalConnector, connection.GetOppositeSiteConnector(connection.SiteConnector));
            Assert.Same(connection.SiteConnector, connection.GetOppositeSiteConnector(connection.LocalConnector));

            var transcript = new TranscriptManager(connection);
            transcript.Start();
            var log = new LogViewerViewModel(connection, transcript);
            connection.SiteConnector.Connect(site);
            transcript.Stop();

            Assert.Contains("230 Login successful", log.Content);
        }

        [Fact]
        public void TheConflictActionChosenInThePreferencesAnswersForFiles()
        {
            string source = LocalRepositoryTests.NewFolder(), target = LocalRepositoryTests.NewFolder();
            System.IO.File.WriteAllText(System.IO.Path.Combine(source, "a.txt"), "new");
            System.IO.File.WriteAllText(System.IO.Path.Combine(target, "a.txt"), "old");
            var run = new TransferRun().Add(LocalDataTests.Connect(source), FSFile.FromLocalFile(System.IO.Path.Combine(source, "a.txt")), LocalDataTests.Connect(target), Servers.Folder(target));
            FileTransmission transfer = run.Conflicts.Single();
            var expected = new[] { ConflictAction.Overwrite, ConflictAction.Rename, ConflictAction.Skip };
            var chosen = new[] { ConflictAutomaticAction.Replace, ConflictAutomaticAction.Rename, ConflictAutomaticAction.Ignore }.Select(choice =>
            {
                Settings.Default.OnUploadConflict = Settings.Default.OnDownloadConflict = choice;
                bool applyForAll;
                return ConflictPresenter.GetAction(transfer, 0, out applyForAll);
            });

            Assert.Equal(expected, chosen.ToArray());
        }

        [Theory]
        [InlineData("ftp", "ftp://joe:pw@files.example.org:2100/pub", "files.example.org", "joe", "pw", 2100, SslMode.None)]
        [InlineData("ftp", "ftps://files.example.org", "files.example.org", "", "", 990, SslMode.Implicit)]
        [InlineData("sftp", "sftp://joe@host.example.org", "host.example.org", "joe", "", 22, SslMode.None)]
        public void APastedAddressFillsTheQuickConnectForm(string protocol, string text, string url, string login, string password, int port, SslMode ssl)
        {
            var form = new ProtocolViewModel(ProtocolFactory.ForName(protocol));

            Assert.True(form.CanPasteUrl(text));
            Assert.Equal(new object[] { url, login, password, port }, new object[] { form.Url, form.Login, form.Password, form.Port });

            Site connected = null;
            MessageAggregator.Default.Subscribe<ConnectSiteMessage>(this, m => connected = m.ConnectSite);
            form.ConnectSiteCommand.Execute(null);
            MessageAggregator.Default.Unsubscribe(this);
            Assert.Equal(ssl, connected.SslMode);
        }

        [Fact]
        public void AnAddressThatDoesNotParseEmptiesTheForm()
        {
            var form = new ProtocolViewModel(ProtocolFactory.ForName("ftp"));
            form.CanPasteUrl("ftp://joe@files.example.org");

            Assert.False(form.CanPasteUrl("not an address at all"));
            Assert.Equal(new object[] { "", "", 0 }, new object[] { form.Url, form.Login, form.Port });
        }

        [Fact]
        public void AnAddedSiteResetsTheS3FormToItsDefaultAddressAndOnlyTheSiteManagerEdits()
        {
            var form = new ProtocolViewModel(ProtocolFactory.ForName("s3"));
            Assert.False(form.EditSiteCommand.CanExecute(null));

            form.Url = "bucket.example.org";
            MessageAggregator.Default.Publish(new SiteAddedMessage(this, new Site()));
            form.Dispose();
            Assert.Equal(form.DefaultUrl, form.Url);
        }

        [Fact]
        public void UploadHeadersAreKeptInTheSettingsAndNothingElseIsReadFromThem()
        {
            Settings.Default.CloudHeaders = null;
            new TransfersViewModel().CloudHeaders.Add(new CloudHeader { Extension = ".css", Name = HttpHeader.ContentType, Value = "text/css" });
            Assert.Equal("text/css", new TransfersViewModel().CloudHeaders.Single().Value);

            using (var stream = new System.IO.MemoryStream())
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new System.Collections.Generic.List<string> { ".css" });
                Settings.Default.CloudHeaders = Convert.ToBase64String(stream.ToArray());
            }
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => new TransfersViewModel().CloudHeaders);
            Settings.Default.CloudHeaders = null;
        }
    }
}
