/*
 * Targets the given tab with a null sender and carries the closeApplication flag unchanged.
 */
namespace FTP.Messages
{
	public class CloseTabMessage : Message
	{
		public CloseTabMessage(FTP.ViewModel.General.ContentViewModel tab, bool closeApplication)
			: base(null, tab)
		{
			CloseApplication = closeApplication;
		}

		public bool CloseApplication { get; private set; }
	}
}
