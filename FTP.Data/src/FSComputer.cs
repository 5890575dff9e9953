/*
 * Directory node that carries a server platform value and always reports a size of zero.
 */
using Microsoft.Win32;


namespace FTP.Data
{
    public class FSComputer : FSDirectory
    {
        public FSComputer(string name, string fullPath) : base(name, fullPath){}
        public FSComputer(FSComputer computer) : base(computer)
        {
            // The base copy cannot reach this property, so it is copied here.
            ServerPlatform = computer.ServerPlatform;
        }

        public NativeMethods.ServerPlatform ServerPlatform { get; set; }

        public override long Size { get { return 0L; } }
    }
}
