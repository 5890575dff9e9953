namespace Amazon.Scvmm.AddIn.Ec2View.InstanceUserControls
{
    using System.Windows;
    using System.Windows.Controls;

    using Amazon.Scvmm.ViewModel.Regions;

    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;

    /// <summary>UserControl that shows information about the instances in a particular region.</summary>
    public partial class SelectedInstanceInRegionView : UserControl
    {
        /// <summary>View model for the instances in a region.</summary>
        public static readonly DependencyProperty RegionalInstanceProperty =
            DependencyProperty.Register(
                "RegionalInstance",
                typeof(RegionalInstanceViewModel),
                typeof(SelectedInstanceInRegionView));

        /// <summary>Initializes a new instance of the <see cref="SelectedInstanceInRegionView" /> class.</summary>
        public SelectedInstanceInRegionView()
        {
            this.InitializeComponent();
        }

        /// <summary>Gets or sets the regional instance.</summary>
        public RegionalInstanceViewModel RegionalInstance
        {
            get
            {
                // The dependency property is registered under the same name as
                // InstancesInRegionView, but a different owner type keeps them separate. Bindings
                // bypass this wrapper, and the value is null until set.
                return (RegionalInstanceViewModel)this.GetValue(RegionalInstanceProperty);
            }

            set
            {
                this.SetValue(RegionalInstanceProperty, value);
            }
        }
    }
}
