/*
 * Holds only the sender and target handed to the Message base.
 */
namespace FTP.Messages
{
	public class DisconnectSiteMessage : Message
	{
		public DisconnectSiteMessage(object sender, object target)
			: base(sender, target)
		{
		}
	}
}
