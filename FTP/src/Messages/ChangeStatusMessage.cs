/*
 * Carries a Status value with the given sender and target.
 */
namespace FTP.Messages
{
	public class ChangeStatusMessage : Message
	{
		public ChangeStatusMessage(object sender, object target, Status status)
			: base(sender, target)
		{
			Status = status;
		}

		public Status Status { get; private set; }
	}
}
