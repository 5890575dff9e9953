using System;
using GalaSoft.MvvmLight;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations.Notifications
{
    /// <summary>
    /// See <see cref="Amazon.Scvmm.Model.Interfaces.INotification"/> for more details
    /// </summary>
    public abstract class NotificationBase : ObservableObject, INotification
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationBase" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="hasProgress">if set to <c>true</c> the notification has progress.</param>
        /// <exception cref="System.ArgumentNullException">
        /// title
        /// or
        /// description
        /// </exception>
        public NotificationBase(string title, string description, DateTimeOffset startTime, bool hasProgress)
        {
            // Empty strings are rejected as well as null, and both cases throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(title))
            {
                throw new System.ArgumentNullException("title");
            }
            if (string.IsNullOrEmpty(description))
            {
                throw new System.ArgumentNullException("description");
            }

            Title = title;
            Description = description;
            StartTime = startTime;
            HasProgress = hasProgress;
            // A notification without progress tracking reports 100 so it never appears unfinished.
            if (!HasProgress)
            {
                Progress = 100;
            }

            // LastUpdate starts equal to StartTime until a later update changes it.
            LastUpdate = StartTime;

            Status = NotificationStatus.None;
            // Message starts as an empty string rather than null so bindings always have text.
            Message = string.Empty;
        }
        #endregion

        #region Private Fields
        /// <summary>Value for LastUpdate</summary>
        private DateTimeOffset _lastUpdate;
        /// <summary>Value for Progress</summary>
        private int _progress;
        /// <summary>Value for Status</summary>
        private NotificationStatus _status;
        /// <summary>Value for Message</summary>
        private string _message;
        /// <summary>Value for ErrorException</summary>
        private Exception _errorException;
        #endregion

        #region INotification Members

        /// <inheritdoc/>
        public string Title { get; private set; }

        /// <inheritdoc/>
        public string Description { get; private set; }

        /// <inheritdoc/>
        public DateTimeOffset StartTime { get; private set; }

        /// <inheritdoc/>
        public DateTimeOffset LastUpdate
        {
            get { return _lastUpdate; }
            set
            {
                // Set raises PropertyChanged only when the value actually changes.
                Set(() => LastUpdate, ref _lastUpdate, value);
            }
        }

        /// <inheritdoc/>
        public int Progress
        {
            get { return _progress; }
            set
            {
                Set(() => Progress, ref _progress, value);
            }
        }

        /// <inheritdoc/>
        public NotificationStatus Status
        {
            get { return _status; }
            set
            {
                Set(() => Status, ref _status, value);
            }
        }

        /// <inheritdoc/>
        public string Message
        {
            get { return _message; }
            set
            {
                Set(() => Message, ref _message, value);
            }
        }

        /// <inheritdoc/>
        public Exception ErrorException
        {
            get { return _errorException; }
            set
            {
                Set(() => ErrorException, ref _errorException, value);
            }
        }

        /// <inheritdoc/>
        public bool HasProgress { get; private set; }
        #endregion
    }
}
