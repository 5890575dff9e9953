using System;
using System.IO;

namespace FTP.Data.Transcripts
{
    // ================================================================================================================
    // CLASS: Listener
    // ================================================================================================================
    /// <summary>
    /// Transcript listener
    /// </summary>
    // ================================================================================================================
    public class Listener
    {
        #region Events
        #region TranscriptAdded
        /// <summary>
        /// Occurs when [transcript added].
        /// </summary>
        public event EventHandler<EventArgs> TranscriptAdded;
        #endregion
        #endregion

        #region Constructors
        #region Listener
        /// <summary>
        /// Initializes a new instance of the <see cref="Listener"/> class.
        /// </summary>
        public Listener()
        {
            // Timestamps are on by default. Set ShowDateInLog to false to write bare messages.
            ShowDateInLog = true;
        }
        #endregion
        #endregion
        
        #region Properties
        #region ShowDateInLog
        /// <summary>
        /// Gets or sets a value indicating whether date are written in the log.
        /// </summary>
        /// <value><c>true</c> if date are written in log; otherwise, <c>false</c>.</value>
        // ---------------------------------------------------------------------------------------------
        public bool ShowDateInLog { get; set; }
        #endregion

        #region TranscriptStream
        /// <summary>
        /// Field to hold the transcript stream
        /// </summary>
        private Stream _transcriptStream;
        /// <summary>
        /// Gets or sets the transcript stream.
        /// </summary>
        /// <value>The transcript stream.</value>
        // ------------------------------------------------------------------------------------------------------------
        public Stream TranscriptStream
        {
            get
            {
                return _transcriptStream;
            }
            set
            {
                _transcriptStream = value;
                // Clearing the writer makes the next Writer read build a new StreamWriter over the
                // new stream. The old writer is only dropped here, not disposed.
                Writer = null;
            }
        }
        #endregion

        #region Writer
        private StreamWriter _writer;
        /// <summary>
        /// Gets or sets the transcript writer.
        /// </summary>
        /// <value>The transcript writer.</value>
        // ------------------------------------------------------------------------------------------------------------
        public StreamWriter Writer
        {
            get
            {
                // The writer is created lazily on first use and stays null while no stream is set,
                // so Write and WriteLine then do nothing. AutoFlush pushes each message to the
                // stream before TranscriptAdded fires.
                if (_writer == null && _transcriptStream != null)
                {
                    _writer = new StreamWriter(_transcriptStream);
                    _writer.AutoFlush = true;
                }
                return _writer;
            }
            private set
            {
                // This property is only used by the TranscriptStream, no need to test parameter
                _writer = value;
            }
        }
        #endregion
        #endregion

        #region Methods
        #region Write
        /// <summary>
        /// Writes the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        // ------------------------------------------------------------------------------------------------------------
        public void Write(string message)
        {
            try 
            {
                if (Writer != null)
                {
                    // Locking on the writer keeps concurrent messages to this listener from
                    // interleaving within one write.
                    lock (Writer)
                    {
                        if (ShowDateInLog)
                        {
                            // This gives "[<current DateTimeOffset>] message" in the current
                            // culture's format. Write adds no line terminator, so consecutive
                            // calls run together on one line.
                            Writer.Write(string.Format("[{0}] {1}", DateTimeOffset.Now, message));
                        }
                        else
                        {
                            Writer.Write(message);
                        }
                        // Handlers run inside the lock, on the thread that wrote the message.
                        if (TranscriptAdded != null)
                        {
                            TranscriptAdded(this, new EventArgs());
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Writing to a closed transcript is ignored
            }
        }
        #endregion 

        #region WriteLine
        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="message">The messsage.</param>
        // ------------------------------------------------------------------------------------------------------------
        public void WriteLine(string message)
        {
            try
            {
                if (Writer != null)
                {
                    // This is the same as Write, except a line terminator follows each message.
                    lock (Writer)
                    {
                        if (ShowDateInLog)
                        {
                            Writer.WriteLine(string.Format("[{0}] {1}", DateTimeOffset.Now, message));
                        }
                        else
                        {
                            Writer.WriteLine(message);
                        }
                        if (TranscriptAdded != null)
                        {
                            TranscriptAdded(this, new EventArgs());
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Writing to a closed transcript is ignored
            }
        }
        #endregion
        #endregion
    }
}
