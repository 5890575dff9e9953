namespace Amazon.Scvmm.AddIn.Ec2View.InstanceUserControls
{
    using System.Windows;
    using System.Windows.Controls;

    using Amazon.Scvmm.ViewModel.Objects;

    using Microsoft.Win32;

    /// <summary>Shows information to obtain an instance's Windows password.</summary>
    public partial class WindowsPasswordInformation : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="WindowsPasswordInformation" /> class.</summary>
        public WindowsPasswordInformation()
        {
            this.InitializeComponent();
        }

        /// <summary>Gets the key file to use to obtain the password.</summary>
        /// <param name="sender">
        /// Not used. <see cref="Button.Click" /> RoutedEventHandler sender argument.
        /// </param>
        /// <param name="e">
        /// Not used. <see cref="Button.Click" /> RoutedEventHandler e argument.
        /// </param>
        private void ChooseFileClick(object sender, RoutedEventArgs e)
        {
            // PEM is listed first, so it is the initial filter, while "All files" still allows
            // other extensions.
            var openFileDialog = new OpenFileDialog
                                     {
                                         DefaultExt = ".pem",
                                         Filter = "PEM File (.pem)|*.pem|All files (*.*)|*.*"
                                     };

            // ShowDialog returns a nullable bool, so both false and null count as no file chosen.
            if (openFileDialog.ShowDialog() == true)
            {
                string filename = openFileDialog.FileName;
                // The view model comes from the DataContext inherited from the password window.
                // With any other DataContext, the chosen file is ignored.
                var viewModel = this.DataContext as InstancePasswordViewModel;
                if (viewModel != null)
                {
                    viewModel.KeyFilePath = filename;
                }
            }
        }
    }
}
