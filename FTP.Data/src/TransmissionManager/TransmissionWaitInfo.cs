using FTP.Managers;

namespace FTP.Data.TransmissionManager
{
    /// <summary>
    /// The transmission wait information.
    /// </summary>
    public class TransmissionWaitInfo
    {
        /// <summary>
        /// Gets or sets the input data.
        /// </summary>
        public Transfer Input { get; set; }

        /// <summary>
        /// Gets or sets the output data.
        /// </summary>
        /// <value>The output.</value>
        public Transfer Output { get; set; }

        /// <summary>
        /// Gets or sets the milliseconds to wait.
        /// </summary>
        public int MillisecondsToWait { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransmissionWaitInfo"/> class.
        /// </summary>
        /// <param name="input">The input data.</param>
        /// <param name="output">The output data.</param>
        public TransmissionWaitInfo(Transfer input, Transfer output)
        {
            // MillisecondsToWait is not set here, so it stays 0 until a caller assigns it. Input
            // and Output are stored as given, and null is not rejected.
            Input = input;
            Output = output;
        }
    } // TransmissionWaitInfo
}
