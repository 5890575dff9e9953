/*
 * Represents a file node, with a factory that fills the name, extension, dates and size from a
 * file on the local disk.
 */
using System;
using System.IO;

namespace FTP.Data
{
    public class FSFile : FSElement
    {
        public FSFile(string name, string fullPath)
            : base(name, fullPath)
        {
        }

        public FSFile(FSFile file)
            : base(file)
        {
        }

        public static FSFile FromLocalFile(string path)
        {
            // Name starts null and is set from FileInfo below, so here the base constructor only
            // normalises the path.
            FSFile file = new FSFile(null, path);
            try
            {
                FileInfo info = new FileInfo(path);
                file.Name = info.Name;
                file.Extension = info.Extension;
                file.CreationDate = info.CreationTime;
                file.ModificationDate = info.LastWriteTime;
                // Local files get a rights object with every flag false.
                file.Right = new FSRight();
                file.Size = info.Length;

                return file;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file when Length is read, yields null instead of
                // an exception.
                return null;
            }
        }
    }
}
