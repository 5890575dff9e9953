namespace FTP.Messages
{
	public class PreferenceChangedMessage : Message
	{
		public PreferenceChangedMessage(string preferenceName)
			: base(null, null)
		{
			PreferenceName = preferenceName;
		}

		public string PreferenceName { get; private set; }
	}
}
