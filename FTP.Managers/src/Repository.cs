/*
 * Holds the bookmark tree of groups, each owning its sites, with LastSavedDate saved alongside.
 * Lookups use List Contains and Remove, so groups match by reference. GetGroup returns the first
 * group that contains a site.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FTP.Managers
{
    [Serializable]
    public abstract class Repository
    {
        protected Repository()
        {
            Groups = new List<Group>();
        }

        public List<Group> Groups { get; set; }

        public DateTime LastSavedDate { get; set; }

        public IEnumerable<Group> GetGroups()
        {
            return Groups;
        }

        public bool AddGroup(Group group)
        {
            // A null or already present group is rejected with false instead of an exception.
            if (group == null || ContainsGroup(group))
                return false;
            Groups.Add(group);
            return true;
        }

        public bool RemoveGroup(Group group)
        {
            return Groups.Remove(group);
        }

        public bool ContainsGroup(Group group)
        {
            return Groups.Contains(group);
        }

        public void AddSite(Site site, Group group)
        {
            // Checks only the given group, so the same site can still sit in another group. A null
            // group throws.
            if (!group.Sites.Contains(site))
                group.Sites.Add(site);
        }

        public bool RemoveSite(Site site)
        {
            Group group = GetGroup(site);
            // False when no group holds the site.
            return group != null && group.Sites.Remove(site);
        }

        public bool RemoveSite(Site site, Group group)
        {
            return group.Sites.Remove(site);
        }

        public IEnumerable<Site> GetSites(Group group)
        {
            return group.Sites;
        }

        public Group GetGroup(Site site)
        {
            return Groups.FirstOrDefault(grp => grp.Sites.Contains(site));
        }
    }
}
