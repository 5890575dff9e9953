namespace FTP.Messages
{
	public class RefreshBookmarksMessage : Message
	{
		public RefreshBookmarksMessage()
			: base(null, null)
		{
		}
	}
}
