/*
 * Uses the given FileBrowserViewModel both as the message sender and as its payload property; the
 * target is null.
 */
namespace FTP.Messages
{
	public class FileBrowserActiveMessage : Message
	{
		public FileBrowserActiveMessage(FTP.ViewModel.FileBrowserViewModel fileBrowserViewModel)
			: base(fileBrowserViewModel, null)
		{
			FileBrowserViewModel = fileBrowserViewModel;
		}

		public FTP.ViewModel.FileBrowserViewModel FileBrowserViewModel { get; private set; }
	}
}
