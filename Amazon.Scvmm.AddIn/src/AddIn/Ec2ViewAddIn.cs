namespace Amazon.Scvmm.AddIn.AddIn
{
    using System.AddIn;
    using System.Windows;

    using Amazon.Scvmm.Tools.Utilities.Logging;

    using GalaSoft.MvvmLight;

    using Microsoft.Practices.ServiceLocation;
    using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns;

    /// <summary>Add-in view for AWS AMI EC2 instances.</summary>
    [AddIn("AWS Systems Manager for Microsoft SCVMM")]
    public class Ec2ViewAddIn : ViewAddInBase
    {
        /// <summary>UI Root for this plugin.</summary>
        private RootEc2View _rootEc2View;

        /// <summary>Logger for this class.</summary>
        private ILogger logger;

        /// <summary>Initializes a new instance of the <see cref="Ec2ViewAddIn" /> class.</summary>
        public Ec2ViewAddIn()
        {
            // must call this to initialize to
            // setup the container for Unity.
            if (!ViewModelBase.IsInDesignModeStatic)
            {
                // Skipped in the designer so the design surface never builds the Unity container
                // or replaces the global service locator.
                Initialization.Initialize();
            }
        }

        /// <summary>Creates the root view control.</summary>
        /// <returns>
        /// Returns <see cref="FrameworkElement" /> or derived instance 
        /// for use as the UI root of this plugin.
        /// </returns>
        public override FrameworkElement CreateViewControl()
        {
            // Take the PowerShellContext and UserDetails from the add-in host
            // and create a PowerShell command that initializes or refreshes
            // the variables that the add-in uses.
            Initialization.UpdateAddInContext(this.PowerShellContext, this.UserDetails);

            // static command handlers can create static MessageBus instancesUpdatedMessage
            // that are shared across AppDomains.  It must be reinitialized.
            Initialization.SetDispatcher();

            // This resolution depends on the constructor having run Initialize, which is what set
            // the locator provider.
            this.logger = ServiceLocator.Current.GetInstance<ILogger>();

            // A new root view is built on every call to this method.
            this._rootEc2View = new RootEc2View();

            return this._rootEc2View;
        }
    }
}
