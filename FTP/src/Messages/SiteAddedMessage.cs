namespace FTP.Messages
{
	public class SiteAddedMessage : Message
	{
		public SiteAddedMessage(object sender, FTP.Managers.Site addedSite)
			: base(sender, null)
		{
			AddedSite = addedSite;
		}

		public FTP.Managers.Site AddedSite { get; private set; }
	}
}
