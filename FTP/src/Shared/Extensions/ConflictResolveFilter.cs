/*
 * Sets whether conflict resolution applies to files, folders, or both.
 */
namespace FTP.Shared.Extensions
{
	public enum ConflictResolveFilter
	{
		FilesOnly,
		FoldersOnly,
		Both
	}
}
