/*
 * Choices when a duplicate folder is met: merge, skip, or cancel the operation.
 */
namespace FTP.ViewModel
{
	public enum DuplicateFolderDialogResult
	{
		Merge,
		Skip,
		Cancel
	}
}
