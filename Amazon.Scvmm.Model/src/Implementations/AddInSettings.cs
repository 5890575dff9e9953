/*
 * Manages the add-in's per-user settings in two stores. The access and secret keys live in the SDK
 * profile store under the profile's name. Other values live in a JSON file under roaming
 * application data, which maps each profile name to its own key/value dictionary. The constructor
 * loads both stores and checks the stored keys against EC2. SaveSettings re-validates the keys
 * only when they changed, registers them, raises CredentialsChanged and then writes the whole
 * file. CancelSettings discards unsaved edits by reloading both stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Amazon.Runtime;
using Amazon.Scvmm.Model.Interfaces;
using Newtonsoft.Json;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Util;
using Amazon.EC2;

namespace Amazon.Scvmm.Model.Implementations
{
    public class AddInSettings : IAddInSettings
    {
        private const string RegionKey         = "DefaultRegion";
        private const string AmazonFolder      = "Amazon";
        private const string ScvmmFolder       = "Scvmm";
        private const string FileName          = "addin-settings.json";
        
        private ILogger _log;
        private ISyteRioProfile _profile;

        private string _accessKey;
        private string _secretKey;

        /// <summary>
        /// Last keys known to be stored in the profile; SaveSettings compares against these to
        /// decide whether a new EC2 validation round-trip is needed.
        /// </summary>
        private string _previousAccessKey;
        private string _previousSecretKey;
        private string _previousRegionEndpointName;

        private string _settingsFile;
        /// <summary>
        /// Records whether the stored keys last passed validation, so a save with unchanged keys
        /// can clear stale errors without calling EC2 again.
        /// </summary>
        private bool _previouslyOk;

        /// <summary>
        /// Holds all profiles' settings so that saving rewrites other users' entries as well.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _fullValues;
        /// <summary>
        /// This is the same instance as _fullValues[ProfileName], so indexer writes land in
        /// _fullValues and are persisted by SaveFile.
        /// </summary>
        private Dictionary<string, string> _values;

        private INotificationRepository _notificationRepository;

        public AddInSettings(ILogger log, ISyteRioProfile profile, INotificationRepository notificationRepository)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            if (notificationRepository == null)
            {
                throw new ArgumentNullException("notificationRepository");
            }

            _profile = profile;
            _log = log;
            _notificationRepository = notificationRepository;
            LoadAllSettings();
            // Only a null ValidationException counts as OK. Any service error other than
            // AuthFailure leaves this false even though validation reported success.
            _previouslyOk = ValidationException == null;
        }

        private void LoadAllSettings()
        {
            AWSCredentials credentials;
            // The keys are cleared before the lookup so that a reload (CancelSettings) drops any
            // unsaved keys when the profile is missing or blank.
            _accessKey = null;
            _secretKey = null;
            if (Util.ProfileManager.TryGetAWSCredentials(ProfileName, out credentials))
            {
                var immutableCredentials = credentials.GetCredentials();
                if (!string.IsNullOrWhiteSpace(immutableCredentials.AccessKey))
                {
                    _accessKey = immutableCredentials.AccessKey;
                    _previousAccessKey = immutableCredentials.AccessKey;
                }

                if (!string.IsNullOrWhiteSpace(immutableCredentials.SecretKey))
                {
                    _secretKey = immutableCredentials.SecretKey;
                    _previousSecretKey = immutableCredentials.SecretKey;
                }
            }

            // A failed file load is logged but not rethrown. The instance then runs with an empty
            // dictionary for this profile, and a later save overwrites the file with only that
            // content.
            try
            {
                LoadSettingsFile();
                _previousRegionEndpointName = DefaultRegionSystemName;
            }
            catch (Exception e)
            {
                _fullValues = new Dictionary<string, Dictionary<string, string>>();
                _values = new Dictionary<string, string>();
                _fullValues[ProfileName] = _values;
                _log.Error(string.Format("Error Loading settings from file {0}", SettingsFile), e);
            }

            // Runs even when no keys were found; the outcome sets the validation error properties
            // shown to the user.
            ValidateCredentials(_accessKey, _secretKey);
        }

        public event EventHandler CredentialsChanged;

        private string SettingsFile
        {
            get
            {
                // The path is computed once and cached, e.g.
                // %APPDATA%\Amazon\Scvmm\addin-settings.json.
                if (_settingsFile == null)
                {
                    var roamingApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    _settingsFile = Path.Combine(roamingApplicationData, AmazonFolder, ScvmmFolder, FileName);
                }

                return _settingsFile;
            }
        }

        public string this[string key]
        {
            get
            {
                string value;
                if (_values.TryGetValue(key, out value))
                {
                    return value;
                }

                // A missing key reads as an empty string, never null, so callers test with
                // IsNullOrWhiteSpace rather than null.
                return string.Empty;
            }
            set
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }

                // Assigning null deletes the key instead of storing null, keeping nulls out of the
                // serialized JSON.
                if (value == null)
                {
                    _values.Remove(key);
                    return;
                }

                _values[key] = value;
            }
        }

        public string DefaultRegionSystemName
        {
            get
            {
                return this[RegionKey];
            }

            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentNullException("value");
                }

                this[RegionKey] = value;
            }
        }

        public string AccessKey
        {
            get
            {
                return _accessKey;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentNullException("value");
                }

                _accessKey = value;
            }
        }

        public string SecretKey
        {
            get
            {
                return _secretKey;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentNullException("value");
                }

                _secretKey = value;
            }
        }

        public string ProfileName
        {
            get
            {
                return _profile.Name;
            }
        }

        public bool HasSettings
        {
            get
            {
                // True when both keys are non-blank; this does not mean they passed validation.
                return !string.IsNullOrWhiteSpace(SecretKey) && !string.IsNullOrWhiteSpace(AccessKey);
            }
        }

        public string AccessKeyValidationError { get; private set; }

        public string SecretKeyValidationError { get; private set; }

        public AmazonServiceException ValidationException { get; private set; }

        /// <summary>
        /// Order matters. Both keys must be non-blank, changed keys are validated before being
        /// registered, and the region is checked last. If the new keys fail validation, nothing is
        /// registered, but the region and other values are still written to the file.
        /// </summary>
        public void SaveSettings()
        {
            if (string.IsNullOrWhiteSpace(AccessKey))
            {
                throw new Ec2AddInException("AccessKey must not be null or empty.");
            }

            if (string.IsNullOrWhiteSpace(SecretKey))
            {
                throw new Ec2AddInException("SecretKey must not be null or empty.");
            }

            if (_previousAccessKey != AccessKey || _previousSecretKey != SecretKey)
            {
                // This returns false only for an AuthFailure service error. Other service errors
                // count as success, so the keys are registered even though ValidationException
                // stays set.
                if (ValidateCredentials(AccessKey, SecretKey))
                { 
                    Util.ProfileManager.RegisterProfile(ProfileName, AccessKey, SecretKey);
                    _previousAccessKey = AccessKey;
                    _previousSecretKey = SecretKey;
                    _previouslyOk = true;
                    // Clears cached per-region EC2 models so they are rebuilt with the new keys
                    // before listeners react to the change event.
                    UnityInitialization.RemoveContainerControlledEC2RegionModels();
                    RaiseCredentialsChangeEvent();
                }
            }
            else if (_previouslyOk)
            {
                // The keys are unchanged and last passed validation, so errors left from an edit
                // that was later reverted are cleared without calling EC2.
                ValidationException = null;
                AccessKeyValidationError = null;
                SecretKeyValidationError = null;
            }

            // The region is checked after credentials are stored, so a missing region throws here,
            // after any new keys were already registered, without writing the file.
            if (string.IsNullOrWhiteSpace(DefaultRegionSystemName))
            {
                throw new Ec2AddInException("DefaultRegionSystemName must not be null.");
            }

            _previousRegionEndpointName = DefaultRegionSystemName;
            SaveFile();
        }

        /// <summary>
        /// The file is saved while this profile's entry is removed, so the file no longer holds it.
        /// An empty dictionary is then reattached in memory so the indexer keeps working.
        /// </summary>
        public void ClearSettings()
        {
            ClearCredentials();

            _fullValues.Remove(ProfileName);
            SaveFile();

            _values = new Dictionary<string, string>();
            _fullValues[ProfileName] = _values;
        }

        public void ClearCredentials()
        {
            Util.ProfileManager.UnregisterProfile(ProfileName);
            _accessKey = null;
            _secretKey = null;
            // Set to empty rather than null; any non-blank keys entered later differ from this and
            // so trigger validation on save.
            _previousAccessKey = string.Empty;
            _previousSecretKey = string.Empty;
            ValidationException = null;
            SecretKeyValidationError = null;
            AccessKeyValidationError = null;
        }

        public void CancelSettings()
        {
            LoadAllSettings();            
        }

        /// <summary>
        /// Logs the error, records a user-visible notification stamped with the current time, and
        /// always throws, so control never returns to the caller.
        /// </summary>
        private void LogErrorAndThrow(string title, string message, Exception e)
        {
            _log.Error(message, e);
            _notificationRepository.AddNotification(new ErrorNotification(title, message, DateTimeOffset.Now,e));
            throw new Ec2AddInException(message, e);
        }

        private void RaiseCredentialsChangeEvent()
        {
            // Copies the delegate first so a handler removed between the null check and the call
            // cannot cause a null reference.
            var eventHandler = CredentialsChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        private void LoadSettingsFile()
        {
            FileOperationTryCatch(() =>
            {
                // Both fields are reset first. A missing file or a file holding JSON null yields
                // an empty dictionary. Malformed JSON throws a Json.NET exception that
                // FileOperationTryCatch does not translate, so it reaches LoadAllSettings'
                // handler.
                _fullValues = null;
                _values = null;
                if (File.Exists(SettingsFile))
                {
                    var fileContent = File.ReadAllText(SettingsFile, System.Text.Encoding.UTF8);
                    _fullValues = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(fileContent);
                }

                if (_fullValues == null)
                {
                    _fullValues = new Dictionary<string, Dictionary<string, string>>();
                }

                // Looking up or creating this profile's entry keeps _values attached to
                // _fullValues.
                if (!_fullValues.TryGetValue(ProfileName, out _values))
                {
                    _values = new Dictionary<string, string>();
                    _fullValues[ProfileName] = _values;
                }
            }, 
            ErrorMessages.AddinSettings_LoadTitle);
        }

        private void SaveFile()
        {
            FileOperationTryCatch(() =>
            {
                var fileContent = JsonConvert.SerializeObject(_fullValues);
                // The directory is created on first save; this does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, fileContent, System.Text.Encoding.UTF8);
            },
            ErrorMessages.AddinSettings_Save_Title);
        }

        /// <summary>
        /// Maps file-system failures to a logged, notified Ec2AddInException whose message includes
        /// the file path. PathTooLongException and DirectoryNotFoundException derive from
        /// IOException, so they must be caught before it to keep their specific messages.
        /// Exceptions of other types pass through unchanged.
        /// </summary>
        private void FileOperationTryCatch(Action operation, string title)
        {
            try
            {
                operation();
            }
            catch (PathTooLongException e)
            {
                LogErrorAndThrow(title, String.Format(ErrorMessages.AddinSettings_PathToLong, SettingsFile), e);
            }
            catch (DirectoryNotFoundException e)
            {
                LogErrorAndThrow(title, String.Format(ErrorMessages.AddinSettings_PathUnavailable, SettingsFile), e);
            }
            catch (IOException e)
            {
                LogErrorAndThrow(title, String.Format(ErrorMessages.AddinSettings_UnspecificIOError, SettingsFile), e);
            }
            catch (UnauthorizedAccessException e)
            {
                LogErrorAndThrow(title, String.Format(ErrorMessages.AddinSettings_PermissionsError, SettingsFile), e);
            }
            catch (SecurityException e)
            {
                LogErrorAndThrow(title, String.Format(ErrorMessages.AddinSettings_PermissionsError, SettingsFile), e);
            }
            catch (NotSupportedException e)
            {
                LogErrorAndThrow(title, String.Format(ErrorMessages.AddinSettings_InvalidPath, SettingsFile), e);
            }
        }

        /// <summary>
        /// Falls back to us-east-1 when the region is blank or not recognized. For example,
        /// "eu-west-1" resolves to that endpoint, while "foo" gives an endpoint whose DisplayName
        /// is "Unknown" and is replaced by us-east-1.
        /// </summary>
        private RegionEndpoint GetEndpoint()
        {
            RegionEndpoint regionEndpoint = RegionEndpoint.USEast1;

            if (!string.IsNullOrEmpty(DefaultRegionSystemName))
            {
                var temp = RegionEndpoint.GetBySystemName(DefaultRegionSystemName);
                if (temp.DisplayName != "Unknown")
                {
                    regionEndpoint = temp;
                }
            }

            return regionEndpoint;
        }

        /// <summary>
        /// Checks the keys with one DescribeRegions call through a short-lived client, which is
        /// disposed afterwards. All three error properties are reset first, so they reflect only
        /// this attempt. Exceptions other than AmazonServiceException propagate to the caller.
        /// </summary>
        private bool ValidateCredentials(string accessKey, string secretKey)
        {
            var success = false;
            try
            {
                AccessKeyValidationError = null;
                SecretKeyValidationError = null;
                ValidationException = null;
                using (var provider = AWSClientFactory.CreateAmazonEC2Client(accessKey, secretKey, GetEndpoint()))
                {
                    provider.DescribeRegions();
                }
                success = true;
            }
            catch (AmazonServiceException e)
            {
                bool serviceExceptionHandled = false;
                ValidationException = e;
                // Only AuthFailure marks the keys as wrong. Other service errors, such as
                // throttling, are kept in ValidationException but treated as passing.
                if (e.ErrorCode == "AuthFailure")
                {
                    serviceExceptionHandled = true;
                    AccessKeyValidationError = ErrorMessages.CredentialsIncorrectErrorMessage;
                    SecretKeyValidationError = ErrorMessages.CredentialsIncorrectErrorMessage;
                }

                if (!serviceExceptionHandled)
                {
                    success = true;
                }
            }

            return success;
        }
    }
}
