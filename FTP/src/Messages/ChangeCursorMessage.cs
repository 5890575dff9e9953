/*
 * Carries a WPF Cursor alongside the sender and target given to Message.
 */
namespace FTP.Messages
{
	public class ChangeCursorMessage : Message
	{
		public ChangeCursorMessage(object sender, object target, System.Windows.Input.Cursor cursor)
			: base(sender, target)
		{
			Cursor = cursor;
		}

		public System.Windows.Input.Cursor Cursor { get; private set; }
	}
}
