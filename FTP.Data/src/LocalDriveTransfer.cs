/*
 * Holds one FileStream for a transfer of a local file: an upload creates or overwrites the file
 * for writing, any other type opens it for reading, and Close flushes and releases it.
 */
using System.IO;

namespace FTP.Data
{
    /// <summary>
    /// Reads or writes a file on a local or network drive.
    /// </summary>
    public class LocalDriveTransfer : Transfer
    {
        FileStream _stream;

        public LocalDriveTransfer(LocalDriveConnector connector, FSElement element, TransferType type)
        {
            // Only files open a stream; folders are only created through CreateDir.
            if (element is FSFile)
            {
                // Upload truncates any existing file; other handles may still read or delete it
                // meanwhile.
                if (type == TransferType.Upload)
                    _stream = new FileStream(element.FullPath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Delete);
                else
                    _stream = new FileStream(element.FullPath, FileMode.Open, FileAccess.Read);
            }
        }

        /// <summary>
        /// A new buffer of the asked size is made on each call; only the first nbRead bytes are
        /// valid, and 0 means end of file.
        /// </summary>
        public override byte[] Read(int length, out int nbRead)
        {
            byte[] buffer = new byte[length];
            // Read and Write need a file element, since no stream is opened for a folder.
            nbRead = _stream.Read(buffer, 0, length);
            return buffer;
        }

        public override void Write(byte[] stream, int length)
        {
            _stream.Write(stream, 0, length);
        }

        public override void CreateDir(FSDirectory directory)
        {
            Directory.CreateDirectory(directory.FullPath);
        }

        public override void Close()
        {
            // For a folder there is no stream, so Close does nothing.
            if (_stream != null)
            {
                _stream.Flush();
                _stream.Dispose();
            }
        }
    }
}
