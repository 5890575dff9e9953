namespace FTP.Messages
{
	public class StartBookmarkSyncMessage : Message
	{
		public StartBookmarkSyncMessage(bool isInSync)
			: base(null, null)
		{
			IsInSync = isInSync;
		}

		public bool IsInSync { get; private set; }
	}
}
