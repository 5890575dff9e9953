using System;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations.Notifications
{
    /// <summary>
    /// Represents a notification that should indicate to a user that an error occurred processing an operation.
    /// </summary>
    public class ErrorNotification : NotificationBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <c>ErrorNotification</c> class.
        /// </summary>
        /// <param name="title">The title of the error notification.</param>
        /// <param name="description">The description of the error notification.</param>
        /// <param name="startTime">The time at which the operation corresponding to the error began.</param>
        public ErrorNotification(string title, string description, DateTimeOffset startTime)
            : this(title, description, startTime, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <c>ErrorNotification</c> class.
        /// </summary>
        /// <param name="title">The title of the error notification.</param>
        /// <param name="description">The description of the error notification.</param>
        /// <param name="startTime">The time at which the operation corresponding to the error began.</param>
        /// <param name="errorException">The underlying exception, if any.</param>
        public ErrorNotification(string title, string description, DateTimeOffset startTime, Exception errorException)
            : base(title, description, startTime, false)
        {
            if (errorException != null)
            {
                // Without an exception, Message keeps the empty default set by the base class.
                Message = errorException.Message;
                ErrorException = errorException;
            }
            // Status is set after the base constructor has reset it to None, so every error
            // notification ends as Failure.
            Status = NotificationStatus.Failure;
        }
        #endregion
    }
}
