namespace FTP.Messages
{
	public class MoveSiteMessage : Message
	{
		public MoveSiteMessage(object sender, object target, FTP.ViewModel.SiteManager.SiteViewModel site, FTP.ViewModel.SiteManager.GroupViewModel group)
			: base(sender, target)
		{
			Site = site;
			Group = group;
		}

		public FTP.ViewModel.SiteManager.SiteViewModel Site { get; private set; }

		public FTP.ViewModel.SiteManager.GroupViewModel Group { get; private set; }
	}
}
