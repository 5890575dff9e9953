namespace Amazon.Scvmm.AddIn.AddIn
{
    using System.AddIn;
    using System.Collections.Generic;

    using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns;
    using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.ContextTypes;

    /// <summary>AWS Actions.</summary>
    [AddIn("AwsAction")]
    public class AwsAction : ActionAddInBase
    {
        /// <summary>Initializes a new instance of the <see cref="AwsAction" /> class.</summary>
        public AwsAction()
        {
            // must call this to initialize the container for Unity
            Initialization.Initialize();
        }

        /// <summary>Called when right context menu of the SCVMM Console is expanded.</summary>
        /// <param name="contextObjects">The context objects.</param>
        public override void PerformAction(IList<ContextObject> contextObjects)
        {
            // Take the PowerShellContext and UserDetails from the add-in host
            // and create a PowerShell command that initializes or refreshes
            // the variables that the add-in uses.
            Initialization.UpdateAddInContext(this.PowerShellContext, this.UserDetails);
        }
    }
}
