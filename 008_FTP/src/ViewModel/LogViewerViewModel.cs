using System;
using FTP.RequestTranscripting;
using FTP.Shared;
using FTP.Data;

namespace FTP.ViewModel
{
    public class LogViewerViewModel : ViewModelBase
    {
        Connector _connector;
        string _transcript;

        public LogViewerViewModel(Connection connection)
        {
            // The connector is taken from the connection with a null argument.
            _connector = connection.GetOppositeSiteConnector(null);
        }

        public string Content
        {
            get { return _transcript; }
        }

        /// <summary>
        /// This only raises a change notification for Content. The text itself is held in
        /// _transcript.
        /// </summary>
        private void Transcript_TranscriptAdded(object sender, EventArgs e)
        {
            OnPropertyChanged("Content");
        }

    }
}
