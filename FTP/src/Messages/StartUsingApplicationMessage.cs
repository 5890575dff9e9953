namespace FTP.Messages
{
	public class StartUsingApplicationMessage : Message
	{
		public StartUsingApplicationMessage()
			: base(null, null)
		{
		}
	}
}
