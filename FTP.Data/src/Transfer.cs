/*
 * Contract for one open transfer: chunked Read and Write, directory creation, and Close to end it.
 */
namespace FTP.Data
{
    public abstract class Transfer
    {
        public abstract byte[] Read(int length, out int nbRead);
        public abstract void Write(byte[] stream, int length);
        public abstract void Close();
        public abstract void CreateDir(FSDirectory directory);
    }
}
