// Stand-in for the add-in SDK of the SCVMM console, a host program that can't be had here: only the
// members the EC2 add-in calls. The host (the console, or a stand-in host such as the example) sets
// PowerShellContext and UserDetails; PowerShellContext hands each script to its ScriptRunner.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.ContextTypes;
using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell;
using Microsoft.VirtualManager.Utils;

namespace Microsoft.SystemCenter.VirtualMachineManager.UIAddIns
{
    public abstract class VmmAddInBase
    {
        public PowerShellContext PowerShellContext { get; set; }

        public UserDetails UserDetails { get; set; }
    }

    public abstract class ViewAddInBase : VmmAddInBase
    {
        public abstract System.Windows.FrameworkElement CreateViewControl();
    }

    public abstract class ActionAddInBase : VmmAddInBase
    {
        public abstract void PerformAction(IList<ContextObject> contextObjects);
    }

    public class UserDetails
    {
        public UserDetails(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; private set; }
    }
}

namespace Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.ContextTypes
{
    public class ContextObject
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}

namespace Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell
{
    public delegate void PowerShellActionCallback<T>(IEnumerable<T> results, ErrorInfo error);

    public class PowerShellContext
    {
        /// <summary>
        /// Runs a script for the host and returns its output lines; it throws when the script fails.
        /// </summary>
        public Func<string, IEnumerable<object>> ScriptRunner { get; set; }

        /// <summary>
        /// Runs the script on another thread and calls back with its output, or with an error.
        /// </summary>
        public void ExecuteScript<T>(string script, PowerShellActionCallback<T> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var results = new List<T>();
                ErrorInfo error = null;
                try
                {
                    if (ScriptRunner == null)
                        throw new InvalidOperationException("This host runs no scripts.");
                    foreach (object line in ScriptRunner(script))
                        results.Add((T)line);
                }
                catch (Exception e)
                {
                    error = new ErrorInfo(e.Message);
                }
                callback(results, error);
            });
        }
    }
}

namespace Microsoft.VirtualManager.Utils
{
    public class ErrorInfo
    {
        public ErrorInfo(string problem)
        {
            Problem = problem;
        }

        public string Problem { get; private set; }
    }
}
