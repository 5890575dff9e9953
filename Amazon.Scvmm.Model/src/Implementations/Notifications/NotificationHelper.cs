using System;
using System.Linq;
using Amazon.Runtime;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations.Notifications
{
    /// <summary>
    /// Contains helper methods to simplify and remove duplication from code related to notifications
    /// </summary>
    public static class NotificationHelper
    {
        #region Exception Handling
        /// <summary>
        /// Gets a user-friendly message from an exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">exception</exception>
        public static string GetMessageFromException(Exception exception, string operation)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // A null operation becomes empty so the string.Format calls below still produce text.
            operation = operation ?? string.Empty;

            // Get a more friendly error message in place of the generic one (if 
            // available
            string message = exception.Message;
            AmazonServiceException awsEx = exception as AmazonServiceException;
            if (awsEx != null)
            {
                // Only these known service error codes get friendly text. Any other error code, or
                // a non-service exception, keeps the exception's own message.
                switch (awsEx.ErrorCode)
                {
                    case "AuthFailure":
                        message = ErrorMessages.CredentialsIncorrectErrorMessage;
                        break;
                    case "UnauthorizedOperation":
                        // The operation name is substituted into the message template for the two
                        // operation-specific errors.
                        message = string.Format(ErrorMessages.IamPolicyDeniesOperation, operation);
                        break;
                    case "IncorrectInstanceState":
                        message = string.Format(ErrorMessages.InvalidInstanceStateError, operation);
                        break;
                    case "SignatureDoesNotMatch":
                        message = ErrorMessages.SignatureDoesNotMatch;
                        break;
                    default:
                        message = exception.Message;
                        break;
                }
            }

            return message;
        }
        #endregion
    }
}
