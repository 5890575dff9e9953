using System.IO;
using System.Text;

namespace FTP.Shared
{
    /// <summary>
    /// Keeps the transcript of a tab's site connector: the commands and replies the connector writes,
    /// from Start to Stop.
    /// </summary>
    public class TranscriptManager
    {
        private readonly Connection _connection;
        private MemoryStream _stream;

        public TranscriptManager(Connection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// The transcript so far.
        /// </summary>
        public string Text
        {
            get
            {
                var stream = _stream;
                return stream == null ? string.Empty : Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public void Start()
        {
            _stream = new MemoryStream();
            _connection.SiteConnector.Transcript.TranscriptStream = _stream;
        }

        public void Stop()
        {
            _connection.SiteConnector.Transcript.TranscriptStream = null;
        }
    }
}
