/*
 * Exposes a settable PowerShellContext from the VMM add-in library, a method that takes a script
 * as a string, a ScriptRun event, read-only string results and error information.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System;
    using System.Collections.Generic;

    using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell;
    using Microsoft.VirtualManager.Utils;

    public interface IPowerShellContext
    {
        PowerShellContext PowerShellContext { get; set; }
        event EventHandler ScriptRun;

        void RunScript(string script);

        IEnumerable<string> Results { get; }
        ErrorInfo Errors { get; }
    }
}
