/*
 * Wraps a WPF Dispatcher behind IDispatcher so callers can queue delegates onto the dispatcher's
 * thread; the constructor rejects null.
 */
using System;
using System.Windows.Threading;
using Amazon.Scvmm.ViewModel.Interfaces;

namespace Amazon.Scvmm.ViewModel.Implementations
{
   /// <summary>
   /// Class that wraps the WPF Dispatcher so it is easily testable.
   /// </summary>
   public class DispatcherInvoker : IDispatcher
   {
      private Dispatcher _dispatcher;

      public DispatcherInvoker(Dispatcher dispatcher)
      {
         if (dispatcher == null)
         {
            throw new ArgumentNullException("dispatcher");
         }

         _dispatcher = dispatcher;
      }

      /// <summary>
      /// Because this is async void, the caller regains control immediately and cannot await
      /// completion. The await only resumes this method once the queued delegate has run.
      /// </summary>
      public async void BeginInvokeAsync(Delegate method, params object[] arguments)
      {
         await _dispatcher.BeginInvoke(method, arguments);
      }
   }
}
