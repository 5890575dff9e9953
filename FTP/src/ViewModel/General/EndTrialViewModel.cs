/*
 * Backs the end-of-trial prompt with two commands that are always enabled. Registering opens a
 * modal registration window bound to a new license view model and owned by the main window. Buying
 * opens a fixed web page in the browser.
 */
namespace FTP.ViewModel.General {
    using Controls;
    using SybeTra.Mvvm.Commands;
    using Managers;
    using Shared;
    using FTP.ViewModel.Preferences;
    using System.Windows;

    public class EndTrialViewModel : ViewModelBase {
        RelayCommand _activateCommand;
        RelayCommand _buyCommand;

        /// <summary>
        /// Exposed as RegisterCommand but stored in _activateCommand, and it runs Activate.
        /// </summary>
        public RelayCommand RegisterCommand {
            get {
                if (_activateCommand == null) {
                    _activateCommand = new RelayCommand(() => {
                                                       Activate();
                                                   }, () => {
                                                       return true;
                                                   });
                }

                return _activateCommand;
            }
        }

        public RelayCommand BuyCommand {
            get {
                if (_buyCommand == null) {
                    _buyCommand = new RelayCommand(() => {
                                                       Buy();
                                                   }, () => {
                                                       return true;
                                                   });
                }

                return _buyCommand;
            }
        }

        /// <summary>
        /// The window is created first because the LicenseViewModel constructor takes it. Owner is
        /// set before ShowDialog, which blocks until the window closes.
        /// </summary>
        void Activate() {
            RegisterApplication r = new RegisterApplication();

            LicenseViewModel l = new LicenseViewModel(r);

            r.DataContext = l;

            r.Owner = Application.Current.MainWindow;
            r.ShowDialog();
        }

        private void Buy() {
            ShellExtensions.OpenWebBrowser("https://store.example/instant/steed");
        }
    }
}
