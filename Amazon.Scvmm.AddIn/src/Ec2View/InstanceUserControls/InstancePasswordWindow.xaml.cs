namespace Amazon.Scvmm.AddIn.Ec2View.InstanceUserControls
{
    using System.Windows;

    using Amazon.Scvmm.ViewModel.Objects;

    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Interaction logic for InstancePasswordWindow.xaml
    /// </summary>
    public partial class InstancePasswordWindow : Window
    {
        /// <summary>Displays a window to extract an instance's password.</summary>
        /// <param name="instance">The instance.</param>
        public InstancePasswordWindow(InstanceViewModel instance)
        {
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            // The override supplies the selected instance wherever the view model's constructor
            // asks for an InstanceViewModel.
            var viewModel = container.Resolve<InstancePasswordViewModel>(
                new DependencyOverride<InstanceViewModel>(instance));
            // DataContext is set before InitializeComponent so the markup's bindings find the view
            // model when they are created.
            this.DataContext = viewModel;

            this.InitializeComponent();
        }
    }
}
