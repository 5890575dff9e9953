/*
 * Holds the process-wide bookmark store as one lazily created instance, which Load replaces with
 * the contents of the XML file and Save writes back. Load and the Instance getter share one lock,
 * so an instance made by Instance before loading is swapped for the file's contents on the first
 * Load. Two fixed groups are kept present. History entries are ordered most recent first, and an
 * older entry for the same reference site is dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace FTP.Managers
{
    [Serializable]
    [XmlRoot(ElementName ="Bookmarks")]
    public class LocalRepository : Repository
    {
        private static readonly object padlock = new object();
        private static LocalRepository repository;
        /// <summary>
        /// Set on the first Load attempt, even a failed one; after that, Load reads the file only
        /// while no repository exists.
        /// </summary>
        private static bool loadAttempted;
        public String RepositoryName;
        public String RepositoryPath;

        protected LocalRepository() { }
        /// <summary>
        /// Fixed identifier for the favorites group; FavoritesGroup and CreateDefaultGroups match
        /// on it.
        /// </summary>
        public static string FavoriteGuidString
        {
            get
            {
                return "5276ab19-8753-459f-8713-337197849f55";
            }
        }
        public static string HistoryGuidString
        {
            get
            {
                return "a65b8cda-3fcd-41d5-a920-cf8dfa2e5f37";
            }
        }
        [XmlIgnore]
        public Group FavoritesGroup
        {
            get
            {
                // Yields null when no group carries the identifier, and CreateDefaultGroups relies
                // on that to decide whether to add the group.
                return Groups.Where(grp => grp.Identifier.Equals(Guid.Parse(FavoriteGuidString))).FirstOrDefault();
            }
        }
        [XmlIgnore]
        public Group HistoryGroup
        {
            get
            {
                return Groups.Where(grp => grp.Identifier.Equals(Guid.Parse(HistoryGuidString))).FirstOrDefault();
            }
        }
        public static LocalRepository Instance
        {
            get
            {
                // Support multithreaded applications vs thread-safe
                lock (padlock)
                {
                    if (repository == null)
                    {
                        repository = new LocalRepository();
                    }
                    return repository;
                }
            }
        }
        /// <summary>
        /// Adds only the default groups that are missing, so calling it again leaves the group list
        /// unchanged.
        /// </summary>
        public void CreateDefaultGroups()
        {
            if (FavoritesGroup == null)
            {
                Group grp = new Group("Favoris",Guid.Parse(FavoriteGuidString));
                Groups.Add(grp);
            }
            if (HistoryGroup == null)
            {
                Group grp = new Group("Historique",Guid.Parse(HistoryGuidString));
                Groups.Add(grp);
            }
        }
        
        public void Save()
        {
            // Stamps the save time before serializing so the written file carries it; the
            // synchronizer compares this value against the online copy's stamp.
            LastSavedDate = DateTime.UtcNow;
            var serializer = new SerializerXml<LocalRepository>();

            serializer.SerializeObject(this, RepositoryPath, RepositoryName);
        }

        public static bool Load(string repositoryPath,string repositoryName)
        {
            lock (padlock)
            {
                // A repository that the Instance getter made before any load is replaced by the file.
                if (repository == null || !loadAttempted)
                {
                    loadAttempted = true;
                    var serializer = new SerializerXml<LocalRepository>();
                    var loadedRepository = serializer.DeserializeObject(repositoryPath,repositoryName);
                    // On a failed read the current instance, which may be null, is kept and false
                    // is returned.
                    if (loadedRepository == null)
                        return false;
                    loadedRepository.CreateDefaultGroups();
                    repository = loadedRepository;
                }
                return true;
            }
        }

        /// <summary>
        /// Puts the site at the front of the history; if its reference identifier is not empty, a
        /// history entry with the same reference is removed first. Example: history [A(ref1),
        /// B(ref2)] plus a new C(ref2) gives [C, A].
        /// </summary>
        public bool AddHistorySite(HistorySite site)
        {
            if (site == null) throw new ArgumentNullException("site");
            //search for site in history
            Site siteTemp = null;
            if (!site.ReferenceSiteIndetifier.Equals(Guid.Empty))
            {
                foreach (HistorySite _site in HistoryGroup.Sites)
                {
                    if (_site.ReferenceSiteIndetifier.Equals(site.ReferenceSiteIndetifier))
                        siteTemp = _site;
                }
            }
            if (siteTemp != null)
                HistoryGroup.Sites.Remove(siteTemp);

            HistoryGroup.Sites.Insert(0, site);

            return true;
        }

    }
}
