/*
 * Runs scripts through the VMM add-in PowerShell context and caches what comes back. RunScript
 * passes the script to that context along with PowerShellCallback. The callback turns each
 * non-null result into a string, stores the error info and then raises ScriptRun. The inner
 * context must be set through the explicit interface property before RunScript. Otherwise only an
 * error is logged and ScriptRun is not raised.
 */
namespace Amazon.Scvmm.Model.Implementations
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell;
    using Microsoft.VirtualManager.Utils;
    using Model.Interfaces;
    using Tools.Utilities.Logging;

    public class PowerShellContext : IPowerShellContext
    {
        private Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell.PowerShellContext _powerShellContext;

        private ILogger _log;

        /// <summary>
        /// Stays null until the first callback, so Results returns null before any script has
        /// completed.
        /// </summary>
        private List<string> _results = null;

        public event EventHandler ScriptRun;

        public PowerShellContext(ILogger log)
        {
            _log = log;
        }

        /// <summary>
        /// Explicit interface implementation: the inner context can only be read or set through an
        /// IPowerShellContext reference.
        /// </summary>
        Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell.PowerShellContext IPowerShellContext.PowerShellContext
        {
            get { return _powerShellContext; }
            set { _powerShellContext = value; }
        }

        public void RunScript(string script)
        {
            if (_powerShellContext != null)
            {
                _powerShellContext.ExecuteScript(script, new PowerShellActionCallback<object>(PowerShellCallback));
            }
            else
            {
                _log.Error("The PowerShell context was not set and a script was attempted to run");
            }
        }

        private void PowerShellCallback(System.Collections.IEnumerable resultList, ErrorInfo errorInfo)
        {
            // A new list on each callback replaces earlier results, and null entries are skipped,
            // so Results can hold fewer items than the script returned.
            _results = new List<string>();
            foreach (var result in resultList)
            {
                if (result != null)
                {
                    _results.Add(result.ToString());
                }
            }

            // Errors is assigned before ScriptRun is raised, so handlers already see the current
            // run's error info.
            Errors = errorInfo;

            var scriptRunEvent = this.ScriptRun;
            if (scriptRunEvent != null)
            {
                scriptRunEvent(this, EventArgs.Empty);
            }
        }

        public IEnumerable<string> Results => _results;

        public ErrorInfo Errors { get; private set; }
    }
}
