/*
 * No payload; only the sender and target reach the Message base.
 */
namespace FTP.Messages
{
	public class EditCanceledMessage : Message
	{
		public EditCanceledMessage(object sender, object target)
			: base(sender, target)
		{
		}
	}
}
