namespace Amazon.Scvmm.AddIn
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Amazon.Scvmm.ViewModel.Ec2;

    /// <summary>Manages the view for EC2.</summary>
    public partial class RootEc2View : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="RootEc2View" /> class.</summary>
        public RootEc2View()
        {
            this.InitializeComponent();
            // This runs after InitializeComponent because RootEc2 reads the DataContext. The
            // update check is started without waiting for its result.
            RootEc2.AddinUpdates.CheckForUpdatesAsync();
        }

        /// <summary>Gets the root EC2 of which this control is bound.</summary>
        public RootEc2ViewModel RootEc2
        {
            get
            {
                // Returns null when DataContext is unset or holds another type.
                return this.DataContext as RootEc2ViewModel;
            }
        }

        /// <summary>Hide help and notifications panel if mouse is pressed outside.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A preview handler on the outer border sees every press inside the view before child
            // controls handle it.
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed
                || e.MiddleButton == MouseButtonState.Pressed)
            {
                // Each panel closes only when the press is over neither the panel nor its own
                // toggle, so the toggle can still switch it.
                if (!NotificationBorder.IsMouseOver && !NotificationButton.IsMouseOver)
                {
                    NotificationButton.IsChecked = false;
                }

                if (!HelpBorder.IsMouseOver && !HelpButton.IsMouseOver)
                {
                    HelpButton.IsChecked = false;
                }
            }
        }
    }
}
