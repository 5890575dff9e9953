/*
 * Classifies an FTP server as WindowsNT, Unix, or any other kind.
 */
namespace FTP.Data {
    public enum FtpServerType {
        WindowsNT,
        Unix,
        Other
    }
}
