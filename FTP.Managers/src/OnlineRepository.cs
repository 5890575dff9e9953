/*
 * A concrete Repository whose XML root element is named Bookmarks. It adds no members.
 */
using System;
using System.Xml.Serialization;

namespace FTP.Managers
{
    [Serializable]
    [XmlRoot(ElementName = "Bookmarks")]
    public class OnlineRepository : Repository
    {
    }
}
