/*
 * Carries a Group from FTP.Managers with the given sender and target.
 */
namespace FTP.Messages
{
	public class GroupAddedMessage : Message
	{
		public GroupAddedMessage(object sender, object target, FTP.Managers.Group addedGroup)
			: base(sender, target)
		{
			AddedGroup = addedGroup;
		}

		public FTP.Managers.Group AddedGroup { get; private set; }
	}
}
