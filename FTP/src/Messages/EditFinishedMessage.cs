/*
 * Adds nothing to Message; the sender and target pass straight through.
 */
namespace FTP.Messages
{
	public class EditFinishedMessage : Message
	{
		public EditFinishedMessage(object sender, object target)
			: base(sender, target)
		{
		}
	}
}
