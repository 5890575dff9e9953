/*
 * Names cloud storage targets: S3, Azure, or Both together.
 */
namespace FTP.Data {
    public enum CloudType {
        S3, Azure, Both
    }
}
