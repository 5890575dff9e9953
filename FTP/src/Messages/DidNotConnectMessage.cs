/*
 * Carries no data beyond the sender and target passed to Message.
 */
namespace FTP.Messages
{
	public class DidNotConnectMessage : Message
	{
		public DidNotConnectMessage(object sender, object target)
			: base(sender, target)
		{
		}
	}
}
