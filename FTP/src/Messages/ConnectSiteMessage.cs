/*
 * Carries a Site from FTP.Managers along with the given sender and target.
 */
namespace FTP.Messages
{
	public class ConnectSiteMessage : Message
	{
		public ConnectSiteMessage(object sender, object target, FTP.Managers.Site connectSite)
			: base(sender, target)
		{
			ConnectSite = connectSite;
		}

		public FTP.Managers.Site ConnectSite { get; private set; }
	}
}
