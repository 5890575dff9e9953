/*
 * Wraps a single FTP.Managers Group; its setter is private, so only the constructor sets it.
 */
namespace FTP.Messages
{
	public class GroupRemovedMessage : Message
	{
		public GroupRemovedMessage(object sender, object target, FTP.Managers.Group removedGroup)
			: base(sender, target)
		{
			RemovedGroup = removedGroup;
		}

		public FTP.Managers.Group RemovedGroup { get; private set; }
	}
}
