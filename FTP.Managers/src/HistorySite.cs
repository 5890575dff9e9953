/*
 * A copy of a Site that also stores, in ReferenceSiteIndetifier, the identifier of the site it was
 * copied from.
 */
using System;

namespace FTP.Managers
{
    [Serializable]
    public class HistorySite : Site
    {
        public HistorySite()
        {
        }

        public HistorySite(Site site) : base(site)
        {
            ReferenceSiteIndetifier = site.Identifier;
        }

        public Guid ReferenceSiteIndetifier { get; set; }
    }
}
