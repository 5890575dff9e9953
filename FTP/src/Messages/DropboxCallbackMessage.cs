namespace FTP.Messages
{
	/// <summary>
	/// The Dropbox sign-in came back to the application with its authorization code.
	/// </summary>
	public class DropboxCallbackMessage : Message
	{
		public DropboxCallbackMessage(string code)
			: base(null, null)
		{
			this.code = code;
		}

		public string code { get; private set; }
	}
}
