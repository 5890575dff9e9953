using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using FTP.Controls;
using FTP.Managers;
using FTP.Properties;
using FTP.ViewModel.General;
using Microsoft.Shell;

namespace FTP
{
    /// <summary>
    /// The application: builds the main window and its view model, hands on the command line of
    /// this and of later instances, and shows the crash report on an unhandled exception.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private MainWindowViewModel _mainWindowViewModel;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The language chosen in the preferences applies from the next start.
            if (Settings.Default.Culture != null && !Settings.Default.Culture.Equals(CultureInfo.InvariantCulture))
                LocalizationManager.CurrentUICulture = Settings.Default.Culture;

            MainWindow window = new MainWindow();
            this.MainWindow = window;
            _mainWindowViewModel = new MainWindowViewModel(new CommandViewModel());
            window.DataContext = _mainWindowViewModel;
            window.Show();

            _mainWindowViewModel.ProcessCommandLineArgs(e.Args, true);
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // The first item is the path of the other instance.
            _mainWindowViewModel.ProcessCommandLineArgs(args.Skip(1).ToList(), false);
            return true;
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            CrashReport window = new CrashReport();
            ErrorReportingViewModel viewModel = new ErrorReportingViewModel(e.Exception, window);
            window.DataContext = viewModel;
            if (this.MainWindow != null && this.MainWindow != window && this.MainWindow.IsVisible)
                window.Owner = this.MainWindow;
            window.ShowDialog();

            e.Handled = true;
            if (!viewModel.ShouldContinue)
                Shutdown();
        }
    }
}
