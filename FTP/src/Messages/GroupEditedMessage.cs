/*
 * Holds one FTP.Managers Group, set once in the constructor, beside the sender and target.
 */
namespace FTP.Messages
{
	public class GroupEditedMessage : Message
	{
		public GroupEditedMessage(object sender, object target, FTP.Managers.Group editedGroup)
			: base(sender, target)
		{
			EditedGroup = editedGroup;
		}

		public FTP.Managers.Group EditedGroup { get; private set; }
	}
}
