using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    /// <summary>
    /// The parameterless constructor uses the base default constructor. The element overload passes
    /// an empty message and no site, so only the element identifies the failure.
    /// </summary>
    public class NetworkErrorException : ConnectorException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkErrorException"/> class.
        /// </summary>
        // ---------------------------------------------------------------------------------------------
        public NetworkErrorException()
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkErrorException"/> class.
        /// </summary>
        /// <param name="element">The element.</param>
        // ---------------------------------------------------------------------------------------------
        public NetworkErrorException(FSElement element) : base(string.Empty, ExceptionMethod.None, null, element, null)
        {}
    }
}
