/*
 * Backs an error dialog. Close and Continue both close the window by setting CloseWindow and
 * raising its change notification. They differ only in ShouldContinue, which starts as true and
 * records the command chosen. TextFormattingMode follows the window's scaling and is raised again
 * whenever the window's DPI changes.
 */
namespace FTP.ViewModel.General {
    using System;
    using Controls;
    using SybeTra.Mvvm.Commands;
    using Shared;
    using System.Windows.Media;

    public class ErrorReportingViewModel : ViewModelBase {
        RelayCommand _closeCommand;
        RelayCommand _continueCommand;
        RelayCommand _reportBugCommand;

        /// <summary>
        /// The window is required, because its DpiChanged event is subscribed at once.
        /// </summary>
        public ErrorReportingViewModel(Exception ex,
                                       DpiAwareWindow associatedWindow) {
            ShouldContinue = true;

            AssociatedWindow = associatedWindow;
            AssociatedWindow.DpiChanged += AssociatedWindow_DpiChanged;
        }

        void AssociatedWindow_DpiChanged(object sender, EventArgs e) {
            OnPropertyChanged("TextFormattingMode");
        }

        public DpiAwareWindow AssociatedWindow { get; }

        /// <summary>
        /// Display text formatting only at a scaling of exactly 100. Any other value, such as 125,
        /// gives Ideal.
        /// </summary>
        public TextFormattingMode TextFormattingMode {
            get {
                return AssociatedWindow.Scaling == 100 ? TextFormattingMode.Display : TextFormattingMode.Ideal;
            }
        }

        /// <summary>
        /// Null until DoClose sets it to true.
        /// </summary>
        public bool? CloseWindow { get; set; }


        public bool ShouldContinue { get; set; }

        public RelayCommand ReportBugCommand {
            get {
                if (_reportBugCommand == null) {
                    _reportBugCommand = new RelayCommand(() => {
                                                         ReportBug();
                                                     }, () => {
                                                         return true;
                                                     });
                }

                return _reportBugCommand;
            }
        }

        public RelayCommand CloseCommand {
            get {
                if (_closeCommand == null) {
                    _closeCommand = new RelayCommand(() => {
                                                         Close();
                                                     }, () => {
                                                         return true;
                                                     });
                }

                return _closeCommand;
            }
        }

        public RelayCommand ContinueCommand {
            get {
                if (_continueCommand == null) {
                    _continueCommand = new RelayCommand(() => {
                                                            Continue();
                                                        }, () => {
                                                            return true;
                                                        });
                }

                return _continueCommand;
            }
        }

        /// <summary>
        /// The auto-property raises no notification, so DoClose raises it explicitly to signal that
        /// the window should close.
        /// </summary>
        void DoClose() {
            CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }

        void Close() {
            ShouldContinue = false;
            DoClose();
        }

        void Continue() {
            ShouldContinue = true;
            DoClose();
        }

        void ReportBug() {
            // Opens a fixed support page in the browser.
            ShellExtensions.OpenWebBrowser(@"http://www.vendor.example/steed/support#contactUs");
        }
    }
}
