namespace FTP.Messages
{
	/// <summary>
	/// The user changed the regional format of Windows; dates and sizes are shown again.
	/// </summary>
	public class LocalFormatChangedMessage : Message
	{
		public LocalFormatChangedMessage(string cultureDisplayName)
			: base(null, null)
		{
			CultureDisplayName = cultureDisplayName;
		}

		public string CultureDisplayName { get; private set; }
	}
}
