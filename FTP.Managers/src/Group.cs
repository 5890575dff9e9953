/*
 * Keeps a named list of sites under a Guid identifier so it can be saved as XML. The Sites list
 * starts empty and may hold both plain Site and HistorySite entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FTP.Managers
{
    [Serializable]
    public class Group
    {
        public Group()
        {
            Sites = new List<Site>();
        }

        /// <summary>
        /// Gives a new group a fresh random identifier. The two-argument constructor keeps an
        /// existing one.
        /// </summary>
        public Group(string name) : this(name, Guid.NewGuid())
        {
        }

        public Group(string name, Guid id) : this()
        {
            Name = name;
            Identifier = id;
        }

        public string Name { get; set; }

        public Guid Identifier { get; set; }

        /// <summary>
        /// Both item types are declared so that XmlSerializer can write and read HistorySite
        /// entries in the same list as Site entries.
        /// </summary>
        [XmlArrayItem(typeof(Site)), XmlArrayItem(typeof(HistorySite))]
        public List<Site> Sites { get; set; }

        /// <summary>
        /// XmlIgnore keeps this fixed icon path out of the saved XML.
        /// </summary>
        [XmlIgnore]
        public string Image
        {
            get { return "pack://application:,,/Resources/Icons/generic_folder.ico"; }
        }
    }
}
