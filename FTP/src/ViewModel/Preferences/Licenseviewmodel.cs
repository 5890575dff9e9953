/*
 * Lets the user enter and activate a license key on one preferences pane, and reports the
 * product's trial and registration state from a Manager instance that the view model creates
 * itself. RegisterCommand is enabled only when the entered text matches the key pattern in
 * CanRegister, while the Enter-key command calls Register directly. Register runs the Manager's
 * activation on a worker task, then hands the result to the main thread, where HandleSuccess or
 * HandleError updates the flags and raises change notifications. InProgress, ShowError and
 * ErrorMessage are plain auto-properties, so each change to them is followed by an explicit
 * OnPropertyChanged call.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

using SybeTra.License;
using SybeTra.Mvvm.Commands;

using FTP.Controls;
using FTP.Messages;
using FTP.Properties;
using FTP.Resources.Local;
using FTP.Shared;

namespace FTP.ViewModel.Preferences
{
    /// <summary>
    /// Licence preference view model.
    /// </summary>
    public class LicenseViewModel : PaneViewModel
    {
        #region Private Fields

        /// <summary>
        /// Source of the product state, the trial day count and the activation result; it is
        /// created once in the parameterless constructor and read by every status property and by
        /// Register.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Backing field for EnteredLicense; it is null until the user types, which CanRegister
        /// treats as not registrable.
        /// </summary>
        private string _enteredLicense;

        /// <summary>
        /// Created on the first read of RegisterCommand and kept for the life of the view model.
        /// </summary>
        private RelayCommand _registerCommand;

        /// <summary>
        /// Created on the first read of OnEnterCommand and reused afterwards.
        /// </summary>
        private RelayCommand<KeyEventArgs> _onEnterCommand;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseViewModel"/> class.
        /// </summary>
        public LicenseViewModel()
        {
            Name = Strings.options_licenseTitle;
            Information = Strings.options_licenseInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_license.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_license_over.png";
            
            // These auto-properties raise no change events, so their starting values are set here
            // before any binding reads them.
            InProgress = false;
            ShowError = false;

            // One Manager per view model; every later query and the Register call go through this
            // instance.
            _manager = new Manager();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseViewModel"/> class.
        /// </summary>
        /// <param name="associatedWindow">The associated window.</param>
        public LicenseViewModel(DpiAwareWindow associatedWindow)
            : this()
        {
            // The parameterless constructor has already run through this(), so the Manager, texts
            // and icons exist before the window is attached.
            AssociatedWindow = associatedWindow;
            // TextFormattingMode reads AssociatedWindow.Scaling, so it can only be read on
            // instances built through this overload; the parameterless constructor leaves
            // AssociatedWindow null.
            AssociatedWindow.DpiChanged += new EventHandler(AssociatedWindow_DpiChanged);
        }

        /// <summary>
        /// Gets the associated window.
        /// </summary>
        public DpiAwareWindow AssociatedWindow { get; private set; }

        /// <summary>
        /// Gets the text formatting mode.
        /// </summary>
        public System.Windows.Media.TextFormattingMode TextFormattingMode
        {
            get
            {
                // A scaling of exactly 100 selects Display mode; any other value, for example 125,
                // selects Ideal.
                if (AssociatedWindow.Scaling == 100)
                {
                    return System.Windows.Media.TextFormattingMode.Display;
                }
                else
                {
                    return System.Windows.Media.TextFormattingMode.Ideal;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether request to register on process.
        /// </summary>
        public bool InProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether current state is an error or not.
        /// </summary>
        public bool ShowError
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage
        {
            get;
            set;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the entered license.
        /// </summary>
        public string EnteredLicense
        {
            get
            {
                return _enteredLicense;
            }

            set
            {
                _enteredLicense = value;
                OnPropertyChanged("EnteredLicense");
                // Also raised for RegisterCommand so that bindings on the command are refreshed
                // after each edit of the key.
                OnPropertyChanged("RegisterCommand");
            }
        }

        /// <summary>
        /// Gets the trial period left.
        /// </summary>
        public string TrialLeft
        {
            get
            {
                // Read from the Manager on every access, so the text reflects the count at the
                // moment the binding asks.
                int daysLeft = _manager.NumberOfTrialDaysLeft;

                // One day left
                if (daysLeft <= 1)
                {
                    // Counts of zero and below also take the singular format: 1 and 0 both use
                    // options_licenseDayLeft, while 2 uses options_licenseDaysLeft.
                    return string.Format(Strings.options_licenseDayLeft, daysLeft);
                }

                return string.Format(Strings.options_licenseDaysLeft, daysLeft);
            }
        }

        /// <summary>
        /// Indicates whether the product is valid or not.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Only State.Activated counts as valid, whereas Status shows registered for every
                // state other than Trial and ExpiredTrial; PreferencesViewModel.IsDefault reads
                // this value for the selected license pane.
                if (_manager.ProductState == State.Activated)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gives the product status.
        /// </summary>
        public string Status
        {
            get
            {
                // Any state other than Trial or ExpiredTrial is shown as registered, even if it is
                // not State.Activated.
                if (_manager.ProductState == State.Trial || _manager.ProductState == State.ExpiredTrial)
                {
                    return Strings.options_licenseUnregistered;
                }

                return Strings.options_licenseRegistered;
            }
        }

        /// <summary>
        /// Gets the register command.
        /// </summary>
        public RelayCommand RegisterCommand
        {
            get
            {
                if (_registerCommand == null)
                {
                    _registerCommand = new RelayCommand(
                            () => this.Register(),
                            () => this.CanRegister());
                }

                return _registerCommand;
            }
        }

        /// <summary>
        /// Gets the on enter command.
        /// </summary>
        public RelayCommand<KeyEventArgs> OnEnterCommand
        {
            get
            {
                if (_onEnterCommand == null)
                {
                    // The can-execute predicate is always true; filtering to the Enter key happens
                    // in OnEnterRegister.
                    _onEnterCommand = new RelayCommand<KeyEventArgs>(
                        (e) => this.OnEnterRegister(e),
                        (e) => true);
                }

                return _onEnterCommand;
            }
        }

        /// <summary>
        /// Gets the your license key.
        /// </summary>
        public string YourLicenseKey
        {
            get
            {
                // Shows the key stored in the application settings rather than EnteredLicense;
                // HandleSuccess raises this property so the text is re-read after activation.
                return string.Format(Strings.options_licenseYourKey, Settings.Default.LicenseKey);
            }
        }

        #endregion

        #region Handle Events

        private void AssociatedWindow_DpiChanged(object sender, EventArgs e)
        {
            // Re-raises TextFormattingMode so the view reads the mode again for the new scaling.
            OnPropertyChanged("TextFormattingMode");
        }

        private void HandleSuccess()
        {
            // Runs on the main thread through Register's continuation; clearing InProgress and
            // raising the status, key and validity properties makes the pane re-read the Manager's
            // new state.
            InProgress = false;
            OnPropertyChanged("InProgress");
            OnPropertyChanged("Status");
            OnPropertyChanged("YourLicenseKey");
            OnPropertyChanged("IsValid");

            // Send activated application message.
            ActivatedApplicationMessage activatedApplicationMessage = new ActivatedApplicationMessage();
            // Other parts of the program learn of the activation through the default message
            // aggregator.
            SybeTra.Mvvm.Messenger.MessageAggregator.Default.Publish(activatedApplicationMessage);
        }

        private void HandleError(ActivationStatus status)
        {
            // Clears the busy flag first, so the pane leaves its progress state whatever the error
            // is.
            InProgress = false;
            OnPropertyChanged("InProgress");

            ShowError = true;
            OnPropertyChanged("ShowError");

            switch (status)
            {
                case ActivationStatus.NotFound:
                    ErrorMessage = Strings.options_licenseErrorNotFound;
                    break;
                case ActivationStatus.InvalidFormat:
                    ErrorMessage = Strings.options_licenseErrorBadFormat;
                    break;
                case ActivationStatus.TooManyActivation:
                    ErrorMessage = Strings.options_licenseErrorTooManyActivation;
                    break;
                case ActivationStatus.Blacklisted:
                    ErrorMessage = Strings.options_licenseErrorBlacklisted;
                    break;
                case ActivationStatus.Error:
                    ErrorMessage = Strings.options_licenseError;
                    break;
                // Any status not listed above, including Valid, leaves ErrorMessage at its
                // previous value, yet ShowError is still set and ErrorMessage is still notified.
                default:
                    break;
            }

            // Notify changes.
            OnPropertyChanged("ErrorMessage");
        }

        #endregion

        private void Register()
        {
            InProgress = true;
            OnPropertyChanged("InProgress");

            // Starts as Error; the worker lambda below overwrites it with the Manager's result.
            ActivationStatus res = ActivationStatus.Error;

            // The Manager's Register call runs on a thread-pool task; the continuation runs once
            // that task finishes, whether it completed or faulted.
            Task.Factory.StartNew(() => { res = _manager.Register(EnteredLicense); }).ContinueWith(
                c =>
                {
                    // A faulted task, where the Manager threw, is reported as the generic Error
                    // status.
                    if (c.Exception != null)
                    {
                        // HandleError and HandleSuccess change bound properties, so both are
                        // dispatched to the main thread through Tools.PerformOnMainThread.
                        Tools.PerformOnMainThread(() =>
                        {
                            res = ActivationStatus.Error;
                            HandleError(res);
                        });
                    }
                    else
                    {
                        Tools.PerformOnMainThread(() =>
                        {
                            // Only ActivationStatus.Valid counts as success; every other result,
                            // for example TooManyActivation, goes to HandleError.
                            if (res != ActivationStatus.Valid)
                            {
                                HandleError(res);
                            }
                            else
                            {
                                HandleSuccess();
                            }
                        });
                    }
                });
        }

        private void OnEnterRegister(KeyEventArgs e)
        {
            // Other keys are ignored; Enter calls Register directly, without consulting
            // CanRegister.
            if (e.Key == Key.Enter)
            {
                this.Register();
            }
        }

        private bool CanRegister()
        {
            // Null or empty text disables the register command before the pattern is tried.
            if (string.IsNullOrEmpty(EnteredLicense))
            {
                return false;
            }

            // Requires exactly five groups of five characters from 0-9 and uppercase A-F, joined
            // by hyphens, such as 0A1B2-C3D4E-5F678-9ABCD-EF012; lowercase letters, spaces or a
            // trailing hyphen make the match fail.
            Regex l = new Regex("^[0-9A-F]{5}-[0-9A-F]{5}-[0-9A-F]{5}-[0-9A-F]{5}-[0-9A-F]{5}$");
            return l.IsMatch(EnteredLicense);
        }
    }
}
