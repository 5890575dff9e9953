/*
 * Represents an ordinary folder node carrying IsBucket and IsContainer flags, both false unless
 * set, with a Size that always reads as zero.
 */
namespace FTP.Data
{
    public class FSFolder : FSDirectory
    {
        public FSFolder(string name, string fullPath)
            : base(name, fullPath)
        {
            this.IsBucket = false;
            this.IsContainer = false;
        }

        public FSFolder(FSFolder folder)
            : base(folder)
        {
            this.IsBucket = folder.IsBucket;
            this.IsContainer = folder.IsContainer;
        }

        public bool IsBucket { get; set; }

        public bool IsContainer { get; set; }

        /// <summary>
        /// A value set through the base setter is stored but never returned.
        /// </summary>
        public override long Size
        {
            get
            {
                return 0;
            }
        }
    }
}
