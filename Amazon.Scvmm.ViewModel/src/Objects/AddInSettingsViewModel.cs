using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Commands;
using Amazon.Scvmm.ViewModel.Objects;
using Amazon.Scvmm.ViewModel.Properties;
using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.ViewModel.Objects
{
    /// <summary>
    /// The user edits copies of the credentials held in this view model; the settings object keeps
    /// the values it has checked, and Cancel restores from it.
    /// </summary>
    public class AddInSettingsViewModel : ValidatingViewModelBase, IDisposable
    {
        #region Members

        /// <summary>
        /// These are the values as typed; they can differ from the ones stored in the settings
        /// while the user is still editing.
        /// </summary>
        private string viewAccessKey = string.Empty;
        private string viewSecretKey = string.Empty;

        private const string SecretKeyPropertyName = "SecretKey";

        private const string AccessKeyPropertyName = "AccessKey";

        private readonly IAddInSettings _settings;

        private Lazy<NamedRelayCommand> _saveSettings;

        private Lazy<NamedRelayCommand> _clearSettings;

        private Lazy<NamedRelayCommand> _editSettings;

        private Lazy<NamedRelayCommand> _cancelEditSettings;

        private Lazy<NamedRelayCommand> _clearKeyPairPaths;

        private Lazy<NamedRelayCommand> _createHostGroups;

        /// <summary>
        /// Are we currently in edit mode. 
        /// </summary>
        private bool _inEditMode;

        private bool _credentialsChanged;

        private readonly ILogger _log;

        /// <summary>
        /// Not readonly, yet it is assigned only in the constructor.
        /// </summary>
        private IAddinVersionProvider versionProvider;

        private readonly IRegionHostGroupCreator _hostGroupCreator;

        /// <summary>
        /// Flag to store if we are currently valid since we started the class, or restored the settings in this instance. 
        /// Results in us not being able to cancel edit mode until we have had successful credentials. 
        /// </summary>
        private bool _previouslyValid;

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize a new instance of our ViewModel for the Add-In Settings User Control 
        /// </summary>
        /// <param name="log">Logger to instance for diagnostics</param>
        /// <param name="settings">Settings object to interface with persisted user settings</param>
        /// <param name="addinVersionProvider">Add-in Version Provider.</param>
        /// <param name="hostGroupCreator">Provider to create host groups</param>
        public AddInSettingsViewModel(ILogger log, IAddInSettings settings, IAddinVersionProvider addinVersionProvider, IRegionHostGroupCreator hostGroupCreator)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            if (addinVersionProvider == null)
            {
                throw new ArgumentNullException("addinVersionProvider");

            }

            if (hostGroupCreator == null)
            {
                throw new ArgumentNullException("hostGroupCreator");
            }

            _log = log;
            
            _settings = settings;

            _hostGroupCreator = hostGroupCreator;

            // Unsubscribed in Dispose; until then the settings object keeps this view model alive.
            _settings.CredentialsChanged += OnCredentialsChanged;

            versionProvider = addinVersionProvider;

            //We keep user settings in two buckets, one model based (the settings file) and one our view bucket which is where we send the 
            //viewmodel on edits to validate them until saved with the validated part of the model. When we cancel, we re-init with the 
            //validated version of the setting. 
            viewAccessKey = settings.AccessKey;
            viewSecretKey = settings.SecretKey;

            //Lazy Instantiation of our commands to ensure we do not late-bind and have a dependency on WPF.  
            
            //command pass-throughs to the settings object exposed 
            _saveSettings = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.AddInSettingsViewModel_SaveSettingsCommandName,
                OnExecuteSaveSettings, OnCanExecuteSaveSettings));
            _clearSettings = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.AddInSettingsViewModel_ClearSettingsCommandName,
                OnExecuteClearSettings, OnCanExecuteClearSettings));
            
            //command specific to the ViewModel interface specifics state. no relevance in the settings object directly
            _editSettings = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.AddInSettingsViewModel_DisplaySettingsCommandName,
                OnExecuteEditSettings, OnCanExecuteEditSettings));
            _cancelEditSettings = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.AddInSettingsViewModel_CancelEditSettingsCommandName,
                OnExecuteCancelEditSettings, OnCanExecuteCancelEditSettings));
            _clearKeyPairPaths = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.AddInSettingsViewModel_ClearKeyPairPaths,
               OnExecuteClearKeyPairPaths, OnCanExecuteClearKeyPairPaths));

            _createHostGroups = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.AddInSettingsViewModel_CreateHostGroupsCommandName,
               OnExecuteCreateHostGroups, OnCanExecuteCreateHostGroups));
            
            // Region list is fixed here from the SDK and is not refreshed later.
            AvailableRegions = RegionEndpoint.EnumerableAllRegions.ToArray();

            //initialize if the seetings are not already defaulted
            if (string.IsNullOrEmpty(DefaultRegion))
            {
                // An empty or missing default region falls back to us-east-1, which writes it into
                // the settings.
                DefaultRegion = RegionEndpoint.USEast1.SystemName;
            }

            //We have two validation paths, in the ViewMode checks for blank or unchanged credentials. AWS Account Validation done below. 
            Validate();

            //If we have any settings validation errors done below in validation. If so, show the user the messed up settings. 
            if (_settings.ValidationException == null)
            {
                // Only valid settings at startup allow cancelling edit mode right away.
                _previouslyValid = true;
            }
            else
            {
                _previouslyValid = false; 
                
                // Copies the settings-level errors onto the key fields so the user sees why the
                // stored credentials were rejected.
                ProcessValidationErrors();
            }

        }

        #endregion
        
        #region Methods
        
        private bool OnCanExecuteCreateHostGroups()
        {
            return _settings.HasSettings;
        }

        private void OnExecuteCreateHostGroups()
        {
          // Only enabled once settings exist.
          _hostGroupCreator.CreateHostGroupsForRegions();
        }

        private void OnExecuteClearSettings()
        {
            //Ask the model to clear the settings for us. 
            _settings.ClearCredentials();

            //Default our bucket of view values    
            _previouslyValid = false;
            // The view copies are emptied so the next Validate flags both keys as empty.
            viewAccessKey = string.Empty;
            viewSecretKey = string.Empty;

            //raise property changed events to let the UI know these are updated. 
            RaisePropertyChanged(() => AccessKey);
            RaisePropertyChanged(() => SecretKey);
            RaisePropertyChanged(() => ValidationError);

            //Both of these properties depend upon the state of the model being available. Raise events that indicate its state is dirty.
            RaisePropertyChanged(() => HasSettings);
            RaisePropertyChanged(() => NeedSettings);

            // Resetting goes through the DefaultRegion setter, so the new value is written into
            // the settings.
            DefaultRegion = RegionEndpoint.USEast1.SystemName;

            // Runs after the fields are reset, so both keys come back as empty errors and the view
            // model stays invalid.
            Validate();
        }

        private bool OnCanExecuteClearSettings()
        {
            return _settings.HasSettings;
        }

        private void OnExecuteSaveSettings()
        {
            // Reset before saving; if the save raises CredentialsChanged, the handler sets the
            // flag back to true.
            _credentialsChanged = false;

            _settings.SaveSettings();

            //validate the settings on the object after save. If none, we succeeded in validation. Setting this flag also clears any errors displayed.  
            if (_settings.ValidationException == null)
            {
                // Leaving edit mode also raises HasSettings and NeedSettings, which read IsValid
                // before Validate below has run.
                InEditMode = false;
                _previouslyValid = true;

                //Clear the dirty flag in the viewmodel error list
                Validate();

                //In validate mode, we just clear all errors in add in settings view model. However, we haven't moved the viewmodel values into our set settings objects. 
                RaisePropertyChanged(() => AccessKey);
                RaisePropertyChanged(() => SecretKey);

                RaisePropertyChanged(() => ValidationError);

                //If we changed the settings, publish them to the backend    
                if (_credentialsChanged)
                {
                    // Raised only after a save that passed validation and actually changed the
                    // credentials.
                    RaiseCredentialsChangedEvent();
                }
            }
            else
            {
                //take a look at how the frame would like to display, OR tell the user they are wrong
                ProcessValidationErrors();
            }
        }

        /// <summary>
        /// This method validates the errors from the settings model itself. 
        /// It moves/copies the error up into the viewmodel itself (pass through property in member this[]).
        /// it notifies the UI to update. 
        /// If it has any errors, this function will also update the IsValid? binding property.
        /// </summary>
        private void ProcessValidationErrors()
        {
            //we need to ensure we put the viewmodel into error mode, pass through. 
            this[AccessKeyPropertyName] = _settings.AccessKeyValidationError;
            // A null or empty message still adds a key, so IsValid turns false whenever the save
            // fails.
            this[SecretKeyPropertyName] = _settings.SecretKeyValidationError;

            RaisePropertyChanged(() => AccessKey);
            RaisePropertyChanged(() => SecretKey);
            RaisePropertyChanged(() => ValidationError);

            //If we failed validation, also update the can save                 
            RaisePropertyChanged(() => IsValid);

        }

        private bool OnCanExecuteSaveSettings()
        {
            // Save is disabled while the typed values differ from the stored ones or are blank, as
            // Validate decides.
            return _settings.HasSettings && IsValid;
        }

        private bool OnCanExecuteEditSettings()
        {
            return !InEditMode;
        }

        /// <summary>
        /// This capability of this command is important. 
        /// If we are in edit mode and cancel, we need to ensure we leave the UI and the User Settings 
        /// in a valid state.
        /// </summary>
        private void OnExecuteEditSettings()
        {
            // Entering edit mode raises HasSettings and NeedSettings through the setter.
            InEditMode = true;
        }

        private bool OnCanExecuteCancelEditSettings()
        {
            //To cancel we have to 
            //have settings 
            //be in the view
            //and the settings have to be known as valid.  
            return InEditMode && _settings.HasSettings && _previouslyValid;
        }

        private void OnExecuteCancelEditSettings()
        {
            //Restore instance settings from the object valid saved version
            _settings.CancelSettings();

            //copy the credentials into the view
            viewAccessKey = _settings.AccessKey;
            // Both view copies are set before Validate so they match the stored values and no
            // error is left.
            viewSecretKey = _settings.SecretKey;

            //No errors should exist currently.  When we return to the user, the previously restored settins are flagged valid. 
            Validate();

            //raise property changed events:
            RaisePropertyChanged(() => AccessKey);
            RaisePropertyChanged(() => SecretKey);
            RaisePropertyChanged(() => DefaultRegion);
            RaisePropertyChanged(() => ValidationError);

            // These names must match the properties below, because the settings keys are used as
            // property names.
            RaisePropertyChanged("NeverConfirmReboot");
            RaisePropertyChanged("NeverConfirmStart");
            RaisePropertyChanged("NeverConfirmStop");
            RaisePropertyChanged("NeverConfirmTermination");

            //set our state to edit mode false, which will then set "HasSettings", "needs settings" to functional 
            InEditMode = false;
        }

        private void OnExecuteClearKeyPairPaths()
        {
            // Null is passed straight to the settings indexer; only this one key is cleared.
            _settings["RecentKeyPairPath1"] = null;
        }

        private bool OnCanExecuteClearKeyPairPaths()
        {
            // A null value is not equal to the empty string, so only an empty string disables the
            // command.
            if (GetString("RecentKeyPairPath1") == string.Empty)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Commands

        public NamedRelayCommand CreateHostGroups
        {
            get { return _createHostGroups.Value; }
        }

        public NamedRelayCommand SaveSettings
        {
            get { return _saveSettings.Value; }
        }

        public NamedRelayCommand ClearSettings
        {
            get { return _clearSettings.Value; }
        }

        public NamedRelayCommand EditSettings
        {
            get { return _editSettings.Value; }
        }

        public NamedRelayCommand CancelEditSettings
        {
            get { return _cancelEditSettings.Value; }
        }

        public NamedRelayCommand ClearKeyPairPathSettings
        {
            get { return _clearKeyPairPaths.Value; }
        }
        #endregion

        #region Events

        private event EventHandler _addInCredentialsChanged;

        public event EventHandler AddInCredentialsChanged
        {
            add { this._addInCredentialsChanged += value; }
            remove { this._addInCredentialsChanged -= value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read License Text from the resources
        /// </summary>
        public string LicenseText
        {
            get { return Resources.License; }
        }

        public Version AddinVersion
        {
            get { return versionProvider.AddinVersion; }

        }

        public bool HasSettings
        {
            get
            {
                // Also false while editing or while any field error is pending, so the read-only
                // view shows only settings that passed validation.
                return (_settings.HasSettings) && (!InEditMode) && (IsValid) && (_settings.ValidationException == null);
            }
        }

        public bool NeedSettings
        {
            get { return !HasSettings; }
        }

        public bool InEditMode
        {
            get { return _inEditMode; }
            set
            {
                Set(ref _inEditMode, value);
                RaisePropertyChanged(() => NeedSettings);
                RaisePropertyChanged(() => HasSettings);

            }
        }

        public string DefaultRegion
        {
            get
            {
                string systemName = _settings.DefaultRegionSystemName ?? string.Empty;

                return systemName;
            }

            set
            {
                // Change is detected by reading back from the settings, because the setter can
                // reject or normalise the value.
                string previous = _settings.DefaultRegionSystemName;

                try
                {
                    _settings.DefaultRegionSystemName = value;

                    if (previous != _settings.DefaultRegionSystemName)
                    {
                        RaisePropertyChanged(() => DefaultRegion, previous, _settings.DefaultRegionSystemName, false);
                    }
                }
                catch (ArgumentNullException) { }
            }
        }

        public string AccessKey
        {
            get 
            { 
                // When there are no errors, the settings value is shown; otherwise the typed value
                // is shown so the user can correct it.
                if (IsValid)
                { 
                    return _settings.AccessKey; 
                }
                return viewAccessKey; 
            }
            set
            {
                // Empty input is never pushed to the settings, but the view copy below still
                // records it so Validate reports it.
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        _settings.AccessKey = value;
                    }
                    catch (ArgumentNullException) { }
                }
                // Validate runs after every keystroke, so error messages update as the user types.
                Set(ref viewAccessKey, value, AccessKeyPropertyName);
                Validate();
            }
        }

        public string SecretKey
        {
            get
            {
                if (IsValid)
                {
                    return _settings.SecretKey; 
                }
                return viewSecretKey;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        _settings.SecretKey = value;
                    }
                    catch (ArgumentNullException) { }
                }
                Set(ref viewSecretKey, value, SecretKeyPropertyName);
                Validate();
            }
        }

        public IEnumerable<RegionEndpoint> AvailableRegions { get; private set; }

        public bool NeverConfirmTermination
        {
            get { return GetBoolean("NeverConfirmTermination"); }
            set { SetValue("NeverConfirmTermination", value);}
        }

        public bool NeverConfirmStop
        {
            get { return GetBoolean("NeverConfirmStop"); }
            set { SetValue("NeverConfirmStop", value); }
        }

        public bool NeverConfirmStart
        {
            get { return GetBoolean("NeverConfirmStart"); }
            set { SetValue("NeverConfirmStart", value); }
        }

        public bool NeverConfirmReboot
        {
            get { return GetBoolean("NeverConfirmReboot"); }
            set { SetValue("NeverConfirmReboot", value); }
        }

        public string ValidationError
        {
            get
            {
                return _settings.AccessKeyValidationError;
            }
        }

        #endregion

        #region Get/Set Values

        public string GetString(string key)
        {
            return _settings[key];
        }

        /// <summary>
        /// A missing or unparseable value gives the default; parsing ignores case, so "True" and
        /// "true" both read as true.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue)
        {
            bool flag;

            if (!Boolean.TryParse(_settings[key], out flag))
            {
                flag = defaultValue;
            }

            return flag;
        }

        public bool GetBoolean(string key)
        {
            return GetBoolean(key, false);
        }

        public void SetValue(string key, string value)
        {
            string previous = GetString(key);

            _settings[key] = value;

            string updatedValue = GetString(key);

            //If the value has changed, raise a property changed event letting the UI know this has updated. Used in the commands buttons. 
            if (previous != updatedValue)
            {
                // The settings key doubles as the property name, so it only reaches a binding when
                // it matches a property here, such as NeverConfirmStop.
                RaisePropertyChanged(key);
            }
        }

        public void SetValue(string key, bool value)
        {
            // Stored as "True" or "False", which GetBoolean parses back.
            SetValue(key, value.ToString());
        }

        #endregion

        #region Model-View Settings Synchronization Events

        private void OnCredentialsChanged(object sender, EventArgs e)
        {
            // Records that a change happened; the outside event is raised only after a successful
            // save.
            _credentialsChanged = true; 
        }

        private void RaiseCredentialsChangedEvent()
        {
            // Copied to a local first so the handler cannot become null between the check and the
            // call.
            EventHandler handler = this._addInCredentialsChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Dispose Related Methods

        /// <summary>
        /// Standard optional disposable pattern. Disposable class or children who have resources that are not managed by managed dlls
        /// like toolkit or frame read references out like unmanaged pointers can implement dispose. Not going to use Finalizer 
        /// for now (the ~name part)
        /// </summary>
        public void Dispose()
        {
            //virtual version of dispose with boolean
            //GC.SuppressFinalize(this) removes it from Finalizer Queue
            //finalizers will be called once if GC ever figures it needs to collect object that was never disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                //clean up what I was subscribed to. 
                _settings.CredentialsChanged -= OnCredentialsChanged;

                //MVVMLight Dispose method
                base.Cleanup();
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// The ValidationError Class is initialized with a pointer to the UserSettings ValidationError object
        /// This method is called on View state transition events to hydrate or review validation with the primary object back end being viewed here. 
        /// </summary>
        protected override void Validate()
        {
            base.Validate();

            //Compare what is exposed to the user to what has actually been validated. If the UI value is different than the validated values
            //then we can assume someone is not done editing the fields. 
            if(string.Compare(viewAccessKey, _settings.AccessKey, StringComparison.Ordinal) != 0)
            {
                this[AccessKeyPropertyName] = Resources.AddinSettingsViewModel_InvalidAccessKey;
            }

            if (string.IsNullOrWhiteSpace(viewAccessKey))
            {
                this[AccessKeyPropertyName] = Resources.AddinSettingsViewModel_EmptyAccessKey;
            }

            if (string.Compare(viewSecretKey, _settings.SecretKey, StringComparison.Ordinal) != 0)
            {
                this[SecretKeyPropertyName] = Resources.AddinSettingsViewModel_InvalidSecretKey;
            }

            if (string.IsNullOrWhiteSpace(viewSecretKey))
            {
                this[SecretKeyPropertyName] = Resources.AddinSettingsViewModel_EmptySecretKey;
            }

            //ensure the UI knows of the change
            RaisePropertyChanged(() => IsValid);
        }
        #endregion
    }
}
