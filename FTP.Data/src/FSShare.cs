/*
 * Directory node that carries a share type value and always reports a size of zero.
 */
using Microsoft.Win32;


namespace FTP.Data
{
    public class FSShare : FSDirectory
    {
        public FSShare(string name, string fullPath) : base(name, fullPath) { }
        public FSShare(FSShare share) : base(share)
        {
            // ShareType is declared only in this class, so the base copy leaves it unset.
            ShareType = share.ShareType;
        }

        public NativeMethods.ShareType ShareType { get; set; }

        public override long Size { get { return 0L; } }
    }
}
