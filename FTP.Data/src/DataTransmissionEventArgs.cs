/*
 * Carries one progress report for a FileTransmission: how much was moved, and the local time at
 * which these args were built, stamped in the constructor.
 */
using System;

namespace FTP.Data
{
    public class DataTransmissionEventArgs : EventArgs
    {
        public FileTransmission Transfer { get; set; }
        public int AmountTransferred { get; set; }
        public DateTime WhenOccured { get; set; }

        public DataTransmissionEventArgs(int amountTransferred, FileTransmission transfer)
        {
            this.Transfer = transfer;
            this.WhenOccured = DateTime.Now;
            this.AmountTransferred = amountTransferred;
        }
    }
}
