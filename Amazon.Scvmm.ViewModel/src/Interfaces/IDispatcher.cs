using System;
using System.Linq;

namespace Amazon.Scvmm.ViewModel.Interfaces
{
    /// <summary>
    /// Defines an interface for marshalling calls to the correct thread
    /// to either update UI elements or change depender properties
    /// </summary>
    public interface IDispatcher
    {
        /// <summary>
        /// Given a method to invoke on another thread, calls ->the Dispatcher->BeginInvoke on that method and returns
        /// 
        /// This method does not awaits the result.
        /// </summary>
        /// <param name="method">The method to invoke from the other thread.</param>
        /// <param name="arguments">Arguments that will be passed to the method.</param>
        void BeginInvokeAsync(Delegate method, params object[] arguments);
    }
}
