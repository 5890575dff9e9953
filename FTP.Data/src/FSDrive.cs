/*
 * Represents a drive root whose display name combines the volume label with the name it was
 * created from. Its readiness is checked live through System.IO.DriveInfo.
 */
using System.IO;

namespace FTP.Data
{
    public class FSDrive : FSDirectory
    {
        /// <summary>
        /// Keeps the constructor's name because the Name getter below is composed and ignores any
        /// value set through the base setter.
        /// </summary>
        private string _internalName;
        public FSDrive(string name, string fullPath)
            : base(name, fullPath)
        {
            this._internalName = name;
        }

        public FSDrive(FSDrive drive)
            : base(drive)
        {
            this.DriveType = drive.DriveType;
            this.VolumeLabel = drive.VolumeLabel;
            this._internalName = drive._internalName;
        }

        public override string Name
        {
            get
            {
                // With VolumeLabel "Data" and name "D:\" this gives "Data (D:\)".
                if (!string.IsNullOrEmpty(VolumeLabel))
                    return VolumeLabel + " (" + this._internalName + ")";

                return this._internalName;
            }
        }

        public DriveType DriveType { get; set; }

        public string VolumeLabel { get; set; }

        public bool IsReady
        {
            get
            {
                // A new DriveInfo is queried on every read, so the result reflects the drive's
                // current state.
                DriveInfo info = new DriveInfo(this._internalName);
                return info.IsReady;
            }
        }
    }
}
