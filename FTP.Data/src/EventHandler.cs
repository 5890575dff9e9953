/*
 * Declares four event delegate signatures, each taking a sender and arguments; only the global one
 * takes plain EventArgs.
 */
namespace FTP.Data {
    public delegate void DataTransmissionEventHandler(object sender, DataTransmissionEventArgs e);
    public delegate void GlobalTransmissionEventHandler(object sender, System.EventArgs e);
    public delegate void TransmissionEventHandler(object sender, TransmissionEventArgs e);
    public delegate void TransmissionManagerEventHandler(object sender, TransmissionManagerEventArgs e);
}
