/*
 * Carries one value of any type T, with the given sender and target.
 */
namespace FTP.Messages
{
	public class GenericMessage<T> : Message
	{
		public GenericMessage(object sender, object target, T content)
			: base(sender, target)
		{
			Content = content;
		}

		public T Content { get; private set; }
	}
}
