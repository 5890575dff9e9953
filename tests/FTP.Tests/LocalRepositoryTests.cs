/*
 * Checks how the bookmark repository saves, loads and organizes sites and groups in a temporary
 * folder. Open resets the process-wide singleton through reflection, loads the file, and falls
 * back to the two default groups, saving them, when the file is missing or damaged. The assembly
 * turns off parallel tests because every test shares that singleton.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FTP.Managers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTP.Tests
{
    public class LocalRepositoryTests
    {
        internal static string NewFolder()
        {
            // A new GUID-named folder under the temp directory for each call; tests never reuse
            // one.
            string folder = Path.Combine(Path.GetTempPath(), "steed-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        // The repository is a process-wide singleton, as the application uses it: each test starts from a fresh one.
        internal static LocalRepository Open(string folder, bool readBeforeLoad = false)
        {
            // These private static field names have to match LocalRepository's; if they are
            // renamed, GetField returns null and every test fails here.
            typeof(LocalRepository).GetField("repository", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(LocalRepository).GetField("loadAttempted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            if (readBeforeLoad)
                Assert.Empty(LocalRepository.Instance.GetGroups());
            // Load reports false for a missing or unreadable file, which sends Open to the default
            // groups below.
            bool loaded = LocalRepository.Load(folder, "bookmarks.xml");
            // The path and name are set on the instance so that Save writes back to this folder.
            LocalRepository.Instance.RepositoryPath = folder;
            LocalRepository.Instance.RepositoryName = "bookmarks.xml";
            if (!loaded)
            {
                LocalRepository.Instance.CreateDefaultGroups();
                LocalRepository.Instance.Save();
            }
            return LocalRepository.Instance;
        }

        [Fact]
        public void SitesAreSavedWithAnEncryptedPasswordAndLoadBack()
        {
            string folder = NewFolder();
            var repository = Open(folder);
            // A new repository holds only its two default groups, favourites and history.
            Assert.Equal(2, repository.GetGroups().Count());
            var group = new Group("Work");
            Assert.True(repository.AddGroup(group));
            repository.AddSite(new Site("home", "ftp.example.org", 21, "bob", "s3cret", "/pub", "/tmp"), group);
            repository.Save();

            string xml = File.ReadAllText(Path.Combine(folder, "bookmarks.xml"));
            // The saved XML must not contain the password as plain text.
            Assert.DoesNotContain("s3cret", xml);

            // Read before it is loaded, as a site opened from the jump list at start-up does: the file still fills it.
            var reloaded = Open(folder, readBeforeLoad: true);
            var site = reloaded.GetGroups().Single(g => g.Name == "Work").Sites.Single();
            // The password comes back decrypted after the reload.
            Assert.Equal("s3cret", site.Password);
            Assert.Equal("/pub", site.RootDir);
            Assert.NotNull(reloaded.FavoritesGroup);
            Assert.NotNull(reloaded.HistoryGroup);
        }

        [Fact]
        public void HistoryKeepsOneEntryPerSiteAndReloadsAsHistorySites()
        {
            string folder = NewFolder();
            var repository = Open(folder);
            var site = new Site("a", "host", 22, "u", "p", null, null);
            repository.AddHistorySite(new HistorySite(site));
            repository.AddHistorySite(new HistorySite(new Site("b", "other", 21, "u", "p", null, null)));
            // Adding a, then b, then a again leaves two entries, with a moved to the front.
            repository.AddHistorySite(new HistorySite(site));
            Assert.Equal(2, repository.HistoryGroup.Sites.Count);
            Assert.Equal("a", repository.HistoryGroup.Sites[0].Name);
            repository.Save();

            var reloaded = Open(folder);
            Assert.All(reloaded.HistoryGroup.Sites, s => Assert.IsType<HistorySite>(s));
            // A history entry keeps the Identifier of the site it was made from, and the reload
            // restores it.
            Assert.Equal(site.Identifier, ((HistorySite)reloaded.HistoryGroup.Sites[0]).ReferenceSiteIndetifier);
        }

        [Fact]
        public void SiteMovesBetweenGroupsAndIsRemovedFromAnyGroup()
        {
            var repository = Open(NewFolder());
            var site = new Site("a", "host", 21, "u", "p", null, null);
            repository.AddSite(site, repository.FavoritesGroup);
            var other = new Group("Other");
            repository.AddGroup(other);
            // Adding the same group a second time is refused.
            Assert.False(repository.AddGroup(other));

            // The first removal takes the site out of favourites, so the later AddSite puts it in
            // only one group.
            Assert.True(repository.RemoveSite(site));
            repository.AddSite(site, other);
            Assert.Same(other, repository.GetGroup(site));
            Assert.Empty(repository.FavoritesGroup.Sites);
            Assert.True(repository.RemoveSite(site));
            // A site that is no longer in any group cannot be removed again.
            Assert.False(repository.RemoveSite(site));
            Assert.True(repository.RemoveGroup(other));
            Assert.False(repository.ContainsGroup(other));
        }

        [Fact]
        public void MissingOrDamagedFileStartsWithDefaultGroups()
        {
            string folder = NewFolder();
            typeof(LocalRepository).GetField("repository", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // An empty folder has no file to load.
            Assert.False(LocalRepository.Load(folder, "bookmarks.xml"));

            // Truncated XML counts as damaged, so Open starts with the defaults and saves them
            // over it.
            File.WriteAllText(Path.Combine(folder, "bookmarks.xml"), "<Bookmarks><Groups>");
            var repository = Open(folder);
            Assert.Equal(2, repository.GetGroups().Count());
            // This second Open loads the defaults saved by the first one.
            Assert.NotNull(Open(folder).FavoritesGroup);
        }
    }
}
