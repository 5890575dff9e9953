/*
 * Lists six conflict responses: Overwrite, Rename, Skip, Cancel, MergeFolder and SkipFolder.
 */
namespace FTP.Data.TransmissionManager {
    public enum ConflictAction {
        Overwrite, Rename, Skip, Cancel, MergeFolder, SkipFolder
    }
}
