/*
 * Preset action for conflicts: ask, replace, rename, or ignore the conflicting item.
 */
namespace FTP.ViewModel.Preferences
{
	public enum ConflictAutomaticAction
	{
		Ask,
		Replace,
		Rename,
		Ignore
	}
}
