namespace Amazon.Scvmm.AddIn.Ec2View.InstanceUserControls
{
    using System.Windows;
    using System.Windows.Controls;

    using Amazon.Scvmm.ViewModel.Regions;

    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;

    /// <summary>UserControl that shows information about the instances in a particular region.</summary>
    public partial class InstancesInRegionView : UserControl
    {
        /// <summary>View model for the instances in a region.</summary>
        public static readonly DependencyProperty RegionalInstanceViewModelProperty =
            DependencyProperty.Register("RegionalInstance", typeof(RegionalInstanceViewModel), typeof(InstancesInRegionView));

        /// <summary>Initializes a new instance of the <see cref="InstancesInRegionView" /> class.</summary>
        public InstancesInRegionView()
        {
            this.InitializeComponent();
        }

        /// <summary>Gets or sets the regional instance.</summary>
        public RegionalInstanceViewModel RegionalInstance
        {
            get
            {
                // The dependency property is registered as "RegionalInstance" to match this
                // wrapper. Bindings set the dependency property directly and bypass these
                // accessors, and the value stays null until set.
                return (RegionalInstanceViewModel)this.GetValue(RegionalInstanceViewModelProperty);
            }

            set
            {
                this.SetValue(RegionalInstanceViewModelProperty, value);
            }
        }
    }
}
