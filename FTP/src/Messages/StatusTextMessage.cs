namespace FTP.Messages
{
	using System;

	/// <summary>
	/// Adds, edits or removes a line of the status bar; edit and remove name the line by the Id it got when added.
	/// </summary>
	public class StatusTextMessage : Message
	{
		public StatusTextMessage(object sender, object target, TextMessagePriority priority, string text, TextMessageActionType actionType)
			: this(sender, target, Guid.NewGuid(), priority, text, actionType)
		{
		}

		internal StatusTextMessage(object sender, object target, Guid id, TextMessagePriority priority, string text, TextMessageActionType actionType)
			: base(sender, target)
		{
			Id = id;
			Priority = priority;
			Text = text;
			ActionType = actionType;
		}

		public Guid Id { get; private set; }

		public TextMessagePriority Priority { get; private set; }

		public string Text { get; private set; }

		public TextMessageActionType ActionType { get; private set; }

		public static StatusTextMessage EditMessage(object sender, object target, Guid id, string text)
		{
			return new StatusTextMessage(sender, target, id, TextMessagePriority.Normal, text, TextMessageActionType.Edit);
		}

		public static StatusTextMessage RemoveMessage(object sender, object target, Guid id)
		{
			return new StatusTextMessage(sender, target, id, TextMessagePriority.Normal, null, TextMessageActionType.Remove);
		}
	}
}
