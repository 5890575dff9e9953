/*
 * Gives a transfer's direction, which is either Download or Upload.
 */
namespace FTP.Data {
    public enum TransferType {
        Download, Upload
    }
}
