/*
 * Choices a duplicate-item dialog can return: move, don't move, move both, skip, cancel.
 */
namespace FTP.ViewModel
{
	public enum DuplicateDialogResult
	{
		DuplicateDialogResultMove,
		DuplicateDialogResultDontMove,
		DuplicateDialogResultMoveBoth,
		DuplicateDialogResultSkip,
		DuplicateDialogResultCancel
	}
}
