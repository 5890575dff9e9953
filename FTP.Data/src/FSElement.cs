/*
 * Base for every node in the file tree, holding the path, metadata, rights and parent link that
 * directories and files share. Identity is the FullPath string: Equals and GetHashCode use only
 * it. That is what lets FSDirectory detect duplicate children and find descendants by path. The
 * copy constructor carries over the stored fields except IsCompressed and IsEncrypted.
 */
using System;

namespace FTP.Data
{
    public abstract class FSElement
    {
        public FSElement(string name, string fullPath)
        {
            this.Name = name;
            // Each non-overlapping "//" becomes "/", so "a//b" gives "a/b" but "a///b" still gives
            // "a//b"; a null fullPath throws here.
            this.FullPath = fullPath.Replace("//", "/");
        }

        public FSElement(FSElement element)
        {
            this.Name = element.Name;
            this.FullPath = element.FullPath;
            this.Extension = element.Extension;
            this.Right = element.Right;
            this.Owner = element.Owner;
            this.S3Owner = element.S3Owner;
            this.Group = element.Group;
            this.CreationDate = element.CreationDate;
            this.ModificationDate = element.ModificationDate;
            // Parent is shared, not copied, so the copy points at the original's parent directory.
            this.Parent = element.Parent;
            this.Size = element.Size;
            this.Hidden = element.Hidden;
            this.VirtualIdentifier = element.VirtualIdentifier;
            this.LinkPath = element.LinkPath;
        }

        public virtual string Name { get; set; }

        public string FullPath { get; set; }

        public string FolderPath
        {
            get
            {
                // For files, strips the trailing Name and keeps the separator, e.g. FullPath
                // "/docs/a.txt" with Name "a.txt" gives "/docs/".
                if (this is FSFile)
                {
                    if (!string.IsNullOrEmpty(this.Name) && this.FullPath.EndsWith(this.Name, StringComparison.Ordinal))
                        return this.FullPath.Substring(0, this.FullPath.Length - this.Name.Length);
                    // This fallback removes every occurrence of Name anywhere in FullPath, not
                    // only at the end.
                    return this.FullPath.Replace(this.Name, string.Empty);
                }
                // Directories return their own path.
                return this.FullPath;
            }
        }

        public string Extension { get; set; }

        public FSRight Right { get; set; }

        public string Owner { get; set; }

        public Tuple<string, string> S3Owner { get; set; }

        public string Group { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ModificationDate { get; set; }

        public FSDirectory Parent { get; set; }

        public virtual long Size { get; set; }

        public bool Hidden { get; set; }

        public string VirtualIdentifier { get; set; }

        public bool IsVirtual
        {
            get { return !string.IsNullOrEmpty(this.VirtualIdentifier); }
        }

        public string LinkPath { get; set; }

        public bool IsSymLink
        {
            get { return !string.IsNullOrEmpty(this.LinkPath); }
        }

        public bool IsCompressed { get; set; }

        public bool IsEncrypted { get; set; }

        public override string ToString()
        {
            return this.FullPath;
        }

        public override int GetHashCode()
        {
            return this.FullPath == null ? 0 : this.FullPath.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Two elements with the same FullPath are equal even if their types or other fields
            // differ; objects that are not FSElement fall back to reference equality.
            if (obj is FSElement)
                return this.FullPath == ((FSElement)obj).FullPath;
            return base.Equals(obj);
        }
    }
}
