/*
 * Keeps known server host keys in an XML file under the common application data folder, so a
 * host's stored fingerprint can be looked up and new ones recorded. The constructor makes sure the
 * folder exists. The HostKeysXML property loads the file once on first use, or builds an empty
 * document with a root element when the file is absent. That cached document is shared by lookups
 * and writes, and each write appends an entry and saves the whole document back to disk.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows;
using FTP.Resources.Local;
using Microsoft.WindowsAPICodePack.Dialogs;
using FTP.Shared;

namespace FTP.Managers
{
	/// <summary>
	/// Handles known Hosts declarations
	/// </summary>
	public class HostKeyManager
	{
        private const string RootElement    = "HostKeys";
        private XmlDocument _hostKeysXML;

        #region ctor
        public HostKeyManager()
        {
            // The folder must exist before SetHostFingerprint saves the file into it.
            DirectoryInfo info = new DirectoryInfo(HostKeysPath);
            if (!info.Exists) info.Create();
        }
        #endregion

        #region properties
        public XmlDocument HostKeysXML
        {
            get
            {
                if (_hostKeysXML == null)
                {
                    _hostKeysXML = new XmlDocument();
                    // With no resolver, external resources that the file references are not
                    // fetched while loading.
                    _hostKeysXML.XmlResolver = null;
                    if (File.Exists(HostKeysPath + HostKeysFileName))
                    {
                        _hostKeysXML.Load(HostKeysPath + HostKeysFileName);
                    }
                    else
                    {
                        // A new document gets a declaration and then the HostKeys root, so the
                        // append in SetHostFingerprint always finds a parent.
                        XmlDeclaration declaration = _hostKeysXML.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                        _hostKeysXML.AppendChild(declaration);

                        XmlNode root = _hostKeysXML.CreateNode(XmlNodeType.Element, RootElement, string.Empty);
                        _hostKeysXML.AppendChild(root);
                    }
                }
                return _hostKeysXML;
            }
        }
        private static string HostKeysFileName { get { return "KnownHosts.xml"; } }
        private string HostKeysPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Steed" + "\\"; } }
        #endregion

        #region methods
        public string GetHostFingerprint(string host)
        {
            // Stays empty when no entry matches. The Host comparison is exact and case-sensitive,
            // and the first matching entry wins.
            string fingerprint = string.Empty;
            foreach (XmlNode node in HostKeysXML.SelectNodes("HostKeys/HostKey"))
            {
                if (node.SelectSingleNode("Host").InnerText.Equals(host))
                {
                    fingerprint = node.SelectSingleNode("Fingerprint").InnerText;
                    break;
                }
            }
            return fingerprint;
        }
        public void SetHostFingerprint(string host, string fingerprint, string algorithm, int size)
        {
            XmlElement node = HostKeysXML.CreateElement("HostKey");

            XmlElement nodeHost = HostKeysXML.CreateElement("Host");
            nodeHost.InnerText=host;
            XmlElement nodeAlgorithm = HostKeysXML.CreateElement("Algorithm");
            nodeAlgorithm.InnerText = algorithm;
            XmlElement nodeSize = HostKeysXML.CreateElement("Size");
            nodeSize.InnerText = Convert.ToString(size);
            XmlElement nodeFingerprint = HostKeysXML.CreateElement("Fingerprint");
            nodeFingerprint.InnerText = fingerprint;

            node.AppendChild(nodeHost);
            node.AppendChild(nodeAlgorithm);
            node.AppendChild(nodeSize);
            node.AppendChild(nodeFingerprint);

            // No existing entry is checked for first, so saving a host twice keeps both entries,
            // and lookups return the older one.
            HostKeysXML.SelectSingleNode(RootElement).AppendChild(node);

            try
            {
                HostKeysXML.Save(HostKeysPath + HostKeysFileName);
            }
            catch (UnauthorizedAccessException)
            {
                // If saving is denied, the new entry stays only in this instance's in-memory
                // document, and the user sees a warning instead of an exception.
                DialogService service = new DialogService();
                service.ShowTaskDialog(Strings.messageBox_sharedKnownHostsInstruction, Strings.messageBox_errorTitle, Strings.messageBox_sharedKnownHostsText, TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning, null, null);
            }
        }

        #endregion
    }
}
