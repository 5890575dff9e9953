using System;
using FTP.Shared;
using FTP.Data;

namespace FTP.ViewModel
{
    public class LogViewerViewModel : ViewModelBase
    {
        Connector _connector;
        TranscriptManager _transcriptManager;
        string _transcript;

        public LogViewerViewModel(Connection connection, TranscriptManager transcriptManager)
        {
            // The connector is taken from the connection with a null argument: the site's.
            _connector = connection.GetOppositeSiteConnector(null);
            _transcriptManager = transcriptManager;
            _transcript = transcriptManager.Text;
            _connector.Transcript.TranscriptAdded += Transcript_TranscriptAdded;
        }

        public string Content
        {
            get { return _transcript; }
        }

        /// <summary>
        /// Takes the text the transcript manager keeps, then notifies that Content changed.
        /// </summary>
        private void Transcript_TranscriptAdded(object sender, EventArgs e)
        {
            _transcript = _transcriptManager.Text;
            OnPropertyChanged("Content");
        }

        protected override void OnDispose()
        {
            _connector.Transcript.TranscriptAdded -= Transcript_TranscriptAdded;
        }

    }
}
