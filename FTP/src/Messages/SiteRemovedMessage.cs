namespace FTP.Messages
{
	/// <summary>
	/// A site left a group; the group is the target, and the site is null when the whole group was cleared.
	/// </summary>
	public class SiteRemovedMessage : Message
	{
		public SiteRemovedMessage(object sender, FTP.Managers.Group target, FTP.Managers.Site removedSite)
			: base(sender, target)
		{
			RemovedSite = removedSite;
		}

		public FTP.Managers.Site RemovedSite { get; private set; }
	}
}
