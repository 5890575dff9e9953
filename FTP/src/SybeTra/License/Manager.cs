using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography;
using FTP.Managers;

namespace SybeTra.License
{
    /// <summary>
    /// Manage steed license. 
    /// Product state is determined by the number of day used and the activation.
    /// </summary>
    public class Manager
    {
        protected const string StoreName = "License.dat";
      
        // License Activation response code value definition
        private const int Active = 200;
        private const int NotFound = 404;
        private const int InvalidFormat = 422;
        private const int TooManyActivation = 429;
        private const int Blacklisted = 423;

        /// <summary>License information.</summary>
        private LicenseInformation _licenseInformation;

        /// <summary>Public key of the product. All icense were generated with the private key.</summary>
        private string publicKey = "-----BEGIN PUBLIC KEY-----\r\nMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAsCjWjPnLOPHTxSYdkSTN\r\nLpQgvYFJtxS61Rpg1o8y+yeKEhNeqy6s/nkT95HZD1MvIIqntaBThNFg9nrOfsUZ\r\nZceFjgPNFqh3c6l/bqQFXfxD61gU7gT33LHZ6WTm1huhdkVxYmFSJsqOTC2pMDdn\r\nt67vdW68c3N4Eo6gpTBDj/fsyfChIAuH2f+zY0Ris0ucwsTZ1r8nIP53xoXQ+Ikt\r\nwCN3XvFx46urIdtAu0PZXDi+hJyao9o2/9pfd8TjgJdLphTd7iOE9XiinXkVT0lm\r\nSv9PIeBZgJwuvZn8Ce5g6Suo2tmsFxgMClKnIf6SkZAyVG4ckeu7TFSec2/27Go8\r\nDwIDAQAB\r\n-----END PUBLIC KEY-----";

        private int _trialLength = 10;

        /// <summary>Return the number of day of trial left.</summary>
        public int NumberOfTrialDaysLeft
        {
            // Goes negative if TrialDayUsed exceeds the trial length, e.g. 12 used of 10 gives -2.
            get { return _trialLength - _licenseInformation.TrialDayUsed; }
        }

        /// <summary>Return the state of the application.</summary>
        public State ProductState
        {
            // Reading this property has side effects: it reopens the store through CheckLicense
            // and may advance the trial day counter and save it.
            get
            {
                // Control if a license key is present and valid
                if (!String.IsNullOrEmpty(FTP.Properties.Settings.Default.LicenseKey) &&
                    CheckLicense(FTP.Properties.Settings.Default.LicenseKey))
                    return State.Activated;

                // Control if the application is in trial version
                if (_licenseInformation.TrialDayUsed >= _trialLength)
                    return State.ExpiredTrial;

                // Control current date, save it if new day
                DateTime now = DateTime.UtcNow.Date;
                // Only the date part is compared, so several launches on the same UTC day count as
                // one trial day.
                if (_licenseInformation.LastLaunchDate.Date != now)
                {
                    // The day is counted on the first read of a new UTC day, so day 1 becomes day
                    // 2 only after midnight UTC.
                    _licenseInformation.TrialDayUsed++;
                    _licenseInformation.LastLaunchDate = now;
                    WriteStore();
                }

                // Trial is returned both for a fresh day and for a repeat launch on the same day.
                return State.Trial;
            }
        }

        /// <summary>Constructor.</summary>
        public Manager()
        {
            // The store must be loaded before any property reads _licenseInformation, which would
            // otherwise be null.
            LoadData();
        }

        /// <summary>Constructor.</summary>
        /// <param name="trialLength">Length in days of the trial.</param>
        public Manager(int trialLength)
        {
            // Set before LoadData so the custom length is in place for later state checks;
            // LoadData itself does not read it.
            this._trialLength = trialLength;
            LoadData();
        }

        /// <summary>
        /// Register a license key.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns></returns>
        public ActivationStatus Register(string licenseKey)
        {
            if (!String.IsNullOrEmpty(licenseKey))
            {
                // Call web service to register
                FTP.LicenseService.LicenseInterfaceClient licenseClient =
                    new FTP.LicenseService.LicenseInterfaceClient();

                // The response is expected as "code:payload", where the payload is the Base64
                // signature for the key.
                string response = licenseClient.validateLicense(licenseKey);
                string[] responseList = response.Split(':');

                // Split always returns at least one element, so this is always true; a non-numeric
                // code makes Convert.ToInt32 throw out of Register.
                if (responseList.Length > 0)
                    switch (Convert.ToInt32(responseList[0]))
                    {
                        case Active:
                            // Throws IndexOutOfRangeException if a 200 response has no colon; text
                            // after a second colon is dropped.
                            string licenseutf8 = response.Split(':')[1];
                            _licenseInformation.LicenseHash = licenseutf8;
                            // The signature is saved before it is checked, because CheckLicense
                            // reloads the store from settings.
                            WriteStore();

                            // The key is stored in settings only after the signature verifies, so
                            // ProductState never sees an unverified key.
                            if (CheckLicense(licenseKey))
                            {
                                FTP.Properties.Settings.Default.LicenseKey = licenseKey;
                                FTP.Properties.Settings.Default.Save();
                                return ActivationStatus.Valid;
                            }   
                            else
                                return ActivationStatus.Error;

                        case NotFound:
                            return ActivationStatus.NotFound;
                        case InvalidFormat:
                            return ActivationStatus.InvalidFormat;
                        case TooManyActivation:
                            return ActivationStatus.TooManyActivation;
                        case Blacklisted:
                            return ActivationStatus.Blacklisted;
                        default:
                            return ActivationStatus.Error; 
                    }
                else
                    return ActivationStatus.Error;
            }
            else
                return ActivationStatus.Error;
        }

        /// <summary>Load license information from settings or generate new one.</summary>
        private void LoadData()
        {
            // An empty Information setting means first run: a new trial starts with zero days
            // used.
            if (String.IsNullOrEmpty(FTP.Properties.Settings.Default.Information))
            {
                _licenseInformation = new LicenseInformation();
                // Stored as the full UTC timestamp; ProductState compares only its date part.
                _licenseInformation.LastLaunchDate = DateTime.UtcNow;
                _licenseInformation.TrialDayUsed = 0;
                WriteStore();
            }
            else
                OpenStore();
        }

        /// <summary>Open the store from settings, on failure treat the trial as used up.</summary>
        private void OpenStore()
        {
            try
            {
                // These arguments must match the ones in WriteStore, or the stored data cannot be
                // read back.
                string infoDecrypted = Protection.Decrypt(FTP.Properties.Settings.Default.Information,
                    Protection.Passphrase(), Protection.Salt(), "SHA1", 2, Protection.Vector(), 256);

                XmlSerializer xs = new XmlSerializer(typeof(LicenseInformation));

                using (StringReader sr = new StringReader(infoDecrypted))
                {
                    // If the XML is not a LicenseInformation, the "as" cast leaves the field null.
                    _licenseInformation = xs.Deserialize(sr) as LicenseInformation;
                }
            }
            catch
            {
                // Any decryption or deserialization failure ends the trial: 10 days used with a
                // default length of 10 gives ExpiredTrial.
                _licenseInformation = new LicenseInformation();
                _licenseInformation.LastLaunchDate = DateTime.UtcNow;
                // This is a fixed 10, not _trialLength, so a Manager built with a longer trial
                // still has days left after a failure.
                _licenseInformation.TrialDayUsed = 10;
            }
        }

        /// <summary>Write license information in settings.</summary>
        private void WriteStore()
        {
            // Errors are swallowed, so a failed save leaves the in-memory state unsaved and the
            // caller is not told.
            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer xs = new XmlSerializer(typeof(LicenseInformation));
                    xs.Serialize(sw, _licenseInformation);

                    string infoEncrypted = Protection.Encrypt(sw.ToString(), Protection.Passphrase(), 
                        Protection.Salt(), "SHA1", 2, Protection.Vector(), 256);

                    FTP.Properties.Settings.Default.Information = infoEncrypted;
                    // Saved at once so the trial counter persists even if the process ends
                    // abnormally.
                    FTP.Properties.Settings.Default.Save();
                }
            }
            catch
            {
            }
        }
        
        /// <summary>Control the license.</summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns>True if the license is valid false otherwise.</returns>
        private bool CheckLicense(string licenseKey)
        {
            // Reloads from settings, which replaces any unsaved in-memory changes to
            // _licenseInformation.
            OpenStore();
            
            if (string.IsNullOrEmpty(_licenseInformation.LicenseHash))
            {
                return false;
            }

            RSAKey rsaKey = new RSAKey();
            RSAParameters rsaParameters;

            // LoadPublicKey leaves Modulus and Exponent null when the key text does not match the
            // expected layout.
            rsaKey.LoadPublicKey(publicKey, out rsaParameters);
            if(rsaParameters.Modulus == null || rsaParameters.Exponent == null)
            {
                return false;
            }

            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.ImportParameters(rsaParameters);

            // Throws FormatException if the stored signature is not valid Base64.
            byte[] hash = Convert.FromBase64String(_licenseInformation.LicenseHash);
            byte[] ObjectBytes = new UTF8Encoding().GetBytes(licenseKey);

            // The signature covers the UTF-8 bytes of the key text with SHA-1, so any change in
            // case or whitespace fails verification.
            return RSA.VerifyData(ObjectBytes, new SHA1CryptoServiceProvider(), hash);
        }
    }
}
