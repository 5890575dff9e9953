/*
 * Declares the download-manager event delegate, which carries TransmissionEventArgs for
 * transmission events.
 */
using FTP.Data;

namespace FTP.ViewModel
{
    public delegate void DownloadManagerViewModelEventHandler(object sender, TransmissionEventArgs e);

}
