/*
 * Fetches an appcast feed from the URL given to the constructor and streams it with an
 * XmlTextReader to find the newest release. Each item element starts a fresh Item, and the
 * release-notes link and enclosure attributes are copied into it as they are read. With no OS,
 * only plain enclosure elements supply the version, link and signature; with an OS, only
 * sparkle:enclosure elements whose sparkle:os value is "win" or "win64" do. Items are ranked
 * through Item.CompareTo, and null is returned when no item gets a version.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace SybeTra.AppUpdater.AppCast
{
    public class Feed
    {
        private const string ItemNode = "item";
        /// <summary>
        /// These names carry the "sparkle:" prefix because XmlTextReader.Name is the qualified name
        /// as written, so they match only feeds that use that prefix.
        /// </summary>
        private const string ReleaseNotesLinkNode = "sparkle:releaseNotesLink";
        private const string EnclosureNode = "enclosure";
        private const string SpecificEnclosureNode = "sparkle:enclosure";
        private const string VersionOsAttribute = "sparkle:os";
        private const string VersionAttribute = "sparkle:version";
        private const string DsaSignatureAttribute = "sparkle:dsaSignature";
        private const string UrlAttribute = "url";
       
        private string _feedUrl;

        public Feed(string feedUrl)
        {
            _feedUrl = feedUrl;
        }

        /// <summary>
        /// The whole response is read in one pass on the calling thread; items are compared only as
        /// each closes.
        /// </summary>
        public Item GetLastVersion(SupportedOS os)
        {
            Item searchResult = null;

            WebRequest request = WebRequest.Create(_feedUrl);

            WebResponse response = request.GetResponse();

            Stream responseStream = response.GetResponseStream();

            Item item = null;

            XmlTextReader xmlReader = new XmlTextReader(responseStream);
            // With no resolver, DTDs and external entities referenced by the feed are not fetched.
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == ItemNode)
                    {
                        item = new Item();
                    }

                    if (xmlReader.Name == ReleaseNotesLinkNode)
                    {
                        // ReadString returns the element's text, and Trim('\n') strips only line
                        // feeds at the ends, not spaces or carriage returns.
                        item.ReleaseNotesLink = xmlReader.ReadString().Trim('\n');
                    }

                    // If an item holds several matching enclosures, each overwrites the last, so
                    // the final one counts.
                    if (xmlReader.Name == EnclosureNode && os == SupportedOS.None)
                    {
                        item.Version = xmlReader.GetAttribute(VersionAttribute);
                        item.DownloadLink = xmlReader.GetAttribute(UrlAttribute);
                        item.DsaSignature = xmlReader.GetAttribute(DsaSignatureAttribute);
                    }

                    if (xmlReader.Name == SpecificEnclosureNode && os != SupportedOS.None)
                    {
                        // Despite its name, this holds the OS tag; the match below is exact and
                        // case-sensitive.
                        string version = xmlReader.GetAttribute(VersionOsAttribute);

                        if (os == SupportedOS.Win32 && "win".Equals(version))
                        {
                            item.Version = xmlReader.GetAttribute(VersionAttribute);
                            item.DownloadLink = xmlReader.GetAttribute(UrlAttribute);
                            item.DsaSignature = xmlReader.GetAttribute(DsaSignatureAttribute);
                        }

                        if (os == SupportedOS.Win64 && "win64".Equals(version))
                        {
                            item.Version = xmlReader.GetAttribute(VersionAttribute);
                            item.DownloadLink = xmlReader.GetAttribute(UrlAttribute);
                            item.DsaSignature = xmlReader.GetAttribute(DsaSignatureAttribute);
                        }
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    // The item is ranked on its closing tag, if it had an enclosure for the OS. Ties keep
                    // the earlier item because the test is strictly greater. For example, 1.9, 1.10
                    // and 1.2 yield 1.10.
                    if (xmlReader.Name == ItemNode && item.Version != null)
                    {
                        if (searchResult == null)
                        {
                            searchResult = item;
                        }
                        else
                        {
                            if (item.CompareTo(searchResult) > 0)
                            {
                                searchResult = item;
                            }
                        }
                    }
                }
            }

            return searchResult;
        }

        public Item GetLastVersion()
        {
            // SupportedOS.None limits the search to plain enclosure elements.
            return GetLastVersion(SupportedOS.None);
        }
    }
}
