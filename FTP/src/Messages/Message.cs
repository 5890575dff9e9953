namespace FTP.Messages
{
	/// <summary>
	/// Base of the messages: who publishes it and, where the message is meant for one subscriber, which.
	/// </summary>
	public abstract class Message
	{
		protected Message(object sender, object target)
		{
			Sender = sender;
			Target = target;
		}

		public object Sender { get; private set; }

		public object Target { get; private set; }
	}
}
