/*
 * Lists connector operations from Connect to SetPermissions, plus None when no operation applies.
 */
namespace FTP.Data.Connectors.Exceptions {
    public enum ExceptionMethod {
        Connect, List, CreateDirectory, CreateFile, DeleteDirectory, DeleteFile, RenameDirectory, RenameFile, MoveDirectory, MoveFile, SetPermissions, None
    }
}
