/*
 * Event data naming a FileTransmission and the local time the args were built. Error stays null
 * unless the second constructor supplies one.
 */
using System;

namespace FTP.Data
{
    public class TransmissionEventArgs : EventArgs
    {
        public FileTransmission Transfer { get; set; }
        public DateTime WhenOccured { get; set; }
        public Exception Error { get; set; }

        public TransmissionEventArgs(FileTransmission transfer)
        {
            this.Transfer = transfer;
            this.WhenOccured = DateTime.Now;
        }

        public TransmissionEventArgs(FileTransmission transfer, Exception error)
            : this(transfer)
        {
            this.Error = error;
        }
    }
}
