/*
 * Declares the add-in's settings: default region, access and secret keys, a profile name, string
 * lookup by key, save, cancel and clear operations, and key validation errors, with an event
 * raised when credentials change.
 */
using System;
using Amazon.Runtime;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IAddInSettings
    {
        event EventHandler CredentialsChanged;

        bool HasSettings { get; }

        string DefaultRegionSystemName { get; set; }
        string AccessKey { get; set; }
        string SecretKey { get; set; }
        string ProfileName { get; }

        string this[string key] { get; set; }

        void ClearSettings();
        void ClearCredentials();
        void SaveSettings();
        void CancelSettings();

        string AccessKeyValidationError { get; }
        string SecretKeyValidationError { get; }

        AmazonServiceException ValidationException { get; }
    }
}
