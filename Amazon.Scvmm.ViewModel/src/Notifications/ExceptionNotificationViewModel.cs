/*
 * Presents an error notification's exception for binding: whether it has an inner exception, the
 * inner exception's message and the outer stack trace. Empty strings stand in for nulls. The inner
 * exception is captured at construction. It is captured again whenever the notification reports
 * that ErrorException changed, and change events are then raised for the three derived properties.
 */
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;

namespace Amazon.Scvmm.ViewModel.Notifications
{
   public class ExceptionNotificationViewModel : NotificationBaseViewModel
   {
       private bool _hasInnerException;
       private Exception _innerException;

       /// <summary>
       /// ErrorException reads through the base class's Notification, so the base constructor must
       /// have run first. A notification without an exception throws here.
       /// </summary>
       public ExceptionNotificationViewModel(ILogger logger, INotification notification) : base(logger, notification)
       {
           if (ErrorException == null)
           {
               throw new ArgumentNullException("ErrorException");
           }

           if (ErrorException.InnerException != null)
           {
               _innerException = ErrorException.InnerException;
               _hasInnerException = true;
           }
       }

       public bool HasInnerException
       {
           get { return _hasInnerException; }
       }

       public string InnerExceptionMessage
       {
           get
           {
               if (_innerException != null)
               {
                   return _innerException.Message;
               }

               return string.Empty;
           }
       }

       public string ExceptionStackTrace
       {
           get
           {
               if (ErrorException.StackTrace != null)
               {
                   return ErrorException.StackTrace;
               }

               return string.Empty;
           }
       }

       protected override void ProcessNotificationPropertyChangedEvent(PropertyChangedEventArgs propertyChanged)
       {
           // Runs after the base class has re-raised the ErrorException change itself, so these
           // derived properties refresh right after it.
           if (propertyChanged.PropertyName == "ErrorException")
           {
               // If the exception is set we need to update some variables
               _innerException = ErrorException.InnerException;
               _hasInnerException = _innerException != null;
               RaisePropertyChanged("HasInnerException");
               RaisePropertyChanged("InnerExceptionMessage");
               RaisePropertyChanged("ExceptionStackTrace");
           }
       }
   }
}
