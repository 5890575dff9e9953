using FTP.Data;
using FTP.Managers;

namespace FTP.Shared
{
    /// <summary>
    /// What a tab is connected to: the local drives on one side, the site's connector on the other,
    /// the tab's transfers between them and its clipboard.
    /// </summary>
    public class Connection
    {
        public Connection(object owner, Site site, FileTransmissionManager fileTransmissionManager, CopyPasteManager copyPasteManager)
        {
            Site = site;
            FileTransmissionManager = fileTransmissionManager;
            CopyPasteManager = copyPasteManager;
            LocalConnector = Protocol.Local.Connector;
            SiteConnector = ProtocolFactory.ForName(site.Protocol).Connector;
        }

        public Site Site { get; private set; }

        public FileTransmissionManager FileTransmissionManager { get; private set; }

        public CopyPasteManager CopyPasteManager { get; private set; }

        public Connector LocalConnector { get; private set; }

        public Connector SiteConnector { get; private set; }

        /// <summary>
        /// The connector of the other pane; with null, the site's.
        /// </summary>
        public Connector GetOppositeSiteConnector(Connector connector)
        {
            return connector == SiteConnector ? LocalConnector : SiteConnector;
        }
    }
}
