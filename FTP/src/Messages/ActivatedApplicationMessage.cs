/*
 * A message with no payload, built with a null sender and target.
 */
namespace FTP.Messages
{
	public class ActivatedApplicationMessage : Message
	{
		public ActivatedApplicationMessage()
			: base(null, null)
		{
		}
	}
}
