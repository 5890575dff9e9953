/*
 * Carries a Site from FTP.Managers with the given sender and target.
 */
namespace FTP.Messages
{
	public class EditSiteMessage : Message
	{
		public EditSiteMessage(object sender, object target, FTP.Managers.Site editSite)
			: base(sender, target)
		{
			EditSite = editSite;
		}

		public FTP.Managers.Site EditSite { get; private set; }
	}
}
