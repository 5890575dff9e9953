namespace FTP.Controls
{
    using System.ComponentModel;
    using FTP.ViewModel.General;

    /// <summary>
    /// The main window: the tabs, the search box, the trial bar and the start screen
    /// (MainWindowViewModel).
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            DragZone = dragZone;
        }

        /// <summary>
        /// Closing asks the view model, which cancels while transfers run and the user declines.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MainWindowViewModel viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null)
                viewModel.CommandViewModel.CloseApplicationCommand.Execute(e);
        }
    }
}
