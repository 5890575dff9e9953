/*
 * Keeps a per-machine list of known host keys in an XML file under the common application data
 * folder, storing each host's key algorithm, size and fingerprint. The constructor creates the
 * folder. HostKeysXML loads the file, or builds an empty document, on first access and caches it.
 * The lookup and update methods both work on that cached document. Each update is saved at once;
 * if the write is denied, a warning is shown and the change stays in memory.
 */
using FTP.Resources.Local;
using FTP.Shared;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Xml;

namespace FTP.Managers
{
  public class HostKeyManager
  {
    private const string RootElement = "HostKeys";

    /// <summary>
    /// Null until HostKeysXML is first read; after that every read and write uses this same
    /// instance.
    /// </summary>
    private XmlDocument _hostKeysXML;

    public HostKeyManager() {
      // Creates the folder up front so a later save does not fail for lack of a directory.
      var hostKeysInfo = new DirectoryInfo(HostKeysPath);
      if (hostKeysInfo.Exists == false) {
        hostKeysInfo.Create();
      }
    }

    public XmlDocument HostKeysXML {
      get {
        if (_hostKeysXML == null) {
          _hostKeysXML = new XmlDocument();
          // With no resolver, loading does not fetch any external DTD or entity the file refers
          // to.
          _hostKeysXML.XmlResolver = null;
          if (File.Exists(HostKeysPath + HostKeysFileName)) {
            _hostKeysXML.Load(HostKeysPath + HostKeysFileName);
          } else {
            // A missing file yields a document holding only the declaration and an empty HostKeys
            // root; nothing reaches disk until the first save.
            var xmldecl = _hostKeysXML.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            _hostKeysXML.AppendChild(xmldecl);
            var root = _hostKeysXML.CreateNode(XmlNodeType.Element, RootElement, string.Empty);
            _hostKeysXML.AppendChild(root);
          }
        }
        return _hostKeysXML;
      }
    }

    private static string HostKeysFileName {
      get {
        return "KnownHosts.xml";
      }
    }

    private string HostKeysPath {
      get {
        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Steed" + "\\";
      }
    }

    /// <summary>
    /// Returns the fingerprint of the first HostKey whose Host text matches exactly and
    /// case-sensitively, so Example.com does not match example.com; returns an empty string when no
    /// host matches.
    /// </summary>
    public string GetHostFingerprint(string host) {
      var fingerprint = string.Empty;
      var nodes = HostKeysXML.SelectNodes("HostKeys/HostKey");
      foreach (XmlNode node in nodes) {
        if (node.SelectSingleNode("Host").InnerText.Equals(host)) {
          fingerprint = node.SelectSingleNode("Fingerprint").InnerText;
          break;
        }
      }
      return fingerprint;
    }

    public void SetHostFingerprint(string host, string fingerprint, string algorithm, int size) {
      // A host already listed gets its key replaced; a new host is appended.
      foreach (XmlNode node in HostKeysXML.SelectNodes("HostKeys/HostKey")) {
        if (node.SelectSingleNode("Host").InnerText.Equals(host)) {
          node.SelectSingleNode("Algorithm").InnerText = algorithm;
          node.SelectSingleNode("Size").InnerText = Convert.ToString(size);
          node.SelectSingleNode("Fingerprint").InnerText = fingerprint;
          SaveHostKeys();
          return;
        }
      }
      var keyElement = HostKeysXML.CreateElement("HostKey");
      var hostElement = HostKeysXML.CreateElement("Host");
      hostElement.InnerText = host;
      var algorithmElement = HostKeysXML.CreateElement("Algorithm");
      algorithmElement.InnerText = algorithm;
      var sizeElement = HostKeysXML.CreateElement("Size");
      sizeElement.InnerText = Convert.ToString(size);
      var fingerprintElement = HostKeysXML.CreateElement("Fingerprint");
      fingerprintElement.InnerText = fingerprint;
      keyElement.AppendChild(hostElement);
      keyElement.AppendChild(algorithmElement);
      keyElement.AppendChild(sizeElement);
      keyElement.AppendChild(fingerprintElement);
      HostKeysXML.SelectSingleNode(RootElement).AppendChild(keyElement);
      SaveHostKeys();
    }

    private void SaveHostKeys() {
      try {
        HostKeysXML.Save(HostKeysPath + HostKeysFileName);
      } catch (UnauthorizedAccessException) {
        // Only a denied write is handled: the user is warned, the new key is kept in memory for
        // this run, and any other exception reaches the caller.
        var dialogService = new DialogService();
        dialogService.ShowTaskDialog(
          Strings.messageBox_sharedKnownHostsInstruction,
          Strings.messageBox_errorTitle,
          Strings.messageBox_sharedKnownHostsText,
          TaskDialogStandardButtons.Ok,
          TaskDialogStandardIcon.Warning,
          null
        );
      }
    }
  }
}
