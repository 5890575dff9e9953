using FTP.Managers;

namespace FTP.Data.Connectors.Exceptions
{
    // ================================================================================================================
    // CLASS: PermissionDeniedException
    // ================================================================================================================
    /// <summary>
    /// Raised when an account do not have the appropriate permission for an action.
    /// </summary>
    // ================================================================================================================
    public class PermissionDeniedException : ConnectorException
    {
        /// <summary>
        /// No site is passed. The element is the only context, with ExceptionMethod.None and no
        /// inner exception.
        /// </summary>
        public PermissionDeniedException(string message, FSElement element)
            : base(message, ExceptionMethod.None, null, element, null)
        {
        }
    }
}
