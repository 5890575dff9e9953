/*
 * Event data about a batch of FileTransmission objects. Each constructor sets a different subset:
 * the time-only one leaves Transmissions null, and Error stays null unless the last constructor
 * supplies it. The constructors without a time argument stamp DateTime.Now in local time.
 */
using System;
using System.Collections.Generic;

namespace FTP.Data
{
    public class TransmissionManagerEventArgs : EventArgs
    {
        public DateTime WhenOccured { get; set; }
        public List<FileTransmission> Transmissions { get; set; }
        public string Error { get; set; }

        public TransmissionManagerEventArgs(DateTime whenOccured, List<FileTransmission> transmissions)
        {
            this.WhenOccured = whenOccured;
            this.Transmissions = transmissions;
        }

        public TransmissionManagerEventArgs(DateTime whenOccured)
        {
            this.WhenOccured = whenOccured;
        }

        public TransmissionManagerEventArgs(List<FileTransmission> transmissions)
        {
            this.WhenOccured = DateTime.Now;
            this.Transmissions = transmissions;
        }

        public TransmissionManagerEventArgs(List<FileTransmission> transmissions, string error)
        {
            this.WhenOccured = DateTime.Now;
            this.Transmissions = transmissions;
            this.Error = error;
        }
    }
}
