/*
 * Holds one appcast entry and orders entries by parsing their Version strings as System.Version,
 * so 1.10 ranks above 1.9.
 */
using System;

namespace SybeTra.AppUpdater.AppCast
{
    public class Item : IComparable<Item>
    {
        public string Version { get; set; }
        public string ReleaseNotesLink { get; set; }
        public string DownloadLink { get; set; }
        public string DsaSignature { get; set; }

        public int CompareTo(Item item)
        {
            // Throws if either string is null or not dotted numeric.
            var searchedVersion = new Version(Version);
            var comparedVersion = new Version(item.Version);
            return searchedVersion.CompareTo(comparedVersion);
        }
    }
}
