/*
 * Lets the user choose a private key file, reads it as UTF-8 text into Key, and asks the wrapped
 * InstanceViewModel to decrypt the instance password with it. A failed read or decryption is
 * stored as a message in _ioError or _decryptionError. The next Validate call copies that message
 * into the validation indexer under KeyFilePath or Key. The get-password command is enabled only
 * once a non-empty key has been read, and the remote desktop command only while the instance has a
 * public IP address. Both commands are created on first access.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Commands;
using Amazon.Scvmm.ViewModel.Properties;

namespace Amazon.Scvmm.ViewModel.Objects
{
    public class InstancePasswordViewModel : ValidatingViewModelBase, IDisposable
    {
        private const string NameTag = "Name";

        private InstanceViewModel _instance;

		private Lazy<NamedRelayCommand> _getPassword;
        private Lazy<NamedRelayCommand> _remoteDesktopProtocolToInstanceCommand;

        private string _key;
        private string _keyFilePath;
        private string _password;

		private ILogger _log;
        /// <summary>
        /// Each holds the message from the last failed decrypt or file read, or null. Validate
        /// reports a non-null message, and setting a new KeyFilePath clears both.
        /// </summary>
        private string _decryptionError;
        private string _ioError;
		private IFileHelper _reader;
        private bool _hasPassword;
        private IRemoteDesktopCaller _remoteDesktopCaller;

        public InstancePasswordViewModel(ILogger log, IFileHelper fileHelper, IRemoteDesktopCaller remoteDesktopCaller, InstanceViewModel instance)
        {
            if (log == null)
                throw new ArgumentNullException("log");
            if (fileHelper == null)
                throw new ArgumentNullException("fileHelper");
            if(remoteDesktopCaller==null)
                throw new ArgumentNullException("remoteDesktopCaller");
            if (instance == null)
                throw new ArgumentNullException("instance");

			_log = log;
			_reader = fileHelper;
            _remoteDesktopCaller = remoteDesktopCaller;
			_instance = instance;

				// The Lazy wrappers build each NamedRelayCommand only when its property is first
				// read, and return the same instance after that.
				_getPassword = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.InstancePasswordViewModel_GetPasswordCommand, OnExecuteGetPassword, OnCanExecuteGetPassword));
            _remoteDesktopProtocolToInstanceCommand = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.RegionalInstanceViewModel_ConnectToSelectedInstanceCommand, OnExecuteRemoteDesktopProtocolToInstanceCommand, OnCanExecuteRemoteDesktopProtocolToInstanceCommand));
        }

        /// <summary>
        /// Runs as the get-password command callback, so results are reported through Password,
        /// HasPasswordDecrypted and the stored error rather than returned. Validate runs in finally
        /// on every outcome.
        /// </summary>
        private async void OnExecuteGetPassword()
        {
            try
            {
                Password = await _instance.GetPasswordAsync(Key, CancellationToken.None);
                _decryptionError = null;
                HasPasswordDecrypted = true;
            }
            catch (Exception ex) when (ex is DecryptionException || ex is CryptographicException)
            {
                Password = null;
                HasPasswordDecrypted = false;
                _decryptionError = Resources.InstancePasswordViewModel_RSAError;
            }
            catch(Ec2AddInException ex)
            {
                // An Ec2AddInException that has an inner exception is reported with the generic
                // error message. One without an inner exception is reported as the password not
                // being ready yet. Password and HasPasswordDecrypted are not changed in this
                // branch.
                if(ex.InnerException != null)
                {
                    _decryptionError = Resources.InstancePasswordViewModel_GenericGetPasswordError;
                }
                else
                {
                    _decryptionError = Resources.InstancePasswordViewModel_PasswordNotReady;
                }
            }
            finally
            {
                Validate();
            }
        }

        private bool OnCanExecuteGetPassword()
        {
            // Key is only set by the KeyFilePath setter, so the command stays disabled until a
            // file has been read with non-empty content.
            return !string.IsNullOrEmpty(this.Key);
        }

        private void OnExecuteRemoteDesktopProtocolToInstanceCommand()
        {
            // Repeats the can-execute check, so executing directly with no public address does
            // nothing.
            if(!String.IsNullOrEmpty(_instance.PublicIpAddress))
                _remoteDesktopCaller.CallRemoteDesktop(_instance.PublicIpAddress);
        }

        private bool OnCanExecuteRemoteDesktopProtocolToInstanceCommand()
        {
            return !String.IsNullOrEmpty(_instance.PublicIpAddress);
        }

        public string InstanceId
        {
            get
            {
                return _instance.InstanceId;
            }
        }

        public string Name
        {
            get
            {
                return _instance.Name;
            }
        }

        public string KeyName
        {
            get
            {
                return _instance.KeyName;
            }
        }

        public bool HasPasswordDecrypted
        {
            get
            {
                return _hasPassword;
            }
            private set
            {
                Set(() => this.HasPasswordDecrypted, ref _hasPassword, value);
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            private set
            {
                Set(()=> this.Password, ref _password, value);
            }
        }

        public string Key
        {
            get
            {
                return _key;
            }

            private set
            {
                Set(() => this.Key, ref _key, value);
            }
        }


        #region Public Properties

		public NamedRelayCommand GetPasswordCommand
        {
            get
            {
                return _getPassword.Value;
            }
        }

        public NamedRelayCommand RemoteDesktopProtocolToInstanceCommand
        {
            get
            {
                return _remoteDesktopProtocolToInstanceCommand.Value;
            }
        }

        /// <summary>
        /// Setting a path stores it, clears both stored errors, then reads the file into Key. If
        /// ReadFile throws Ec2AddInException, the path stays set but Key, Password and
        /// HasPasswordDecrypted are reset and the IO error is reported on KeyFilePath. Other
        /// exception types propagate after Validate has run in finally.
        /// </summary>
        public string KeyFilePath 
        { 
            get
            {
                return _keyFilePath;
            }

            set
            {
                try
                {

                    Set(() => this.KeyFilePath, ref _keyFilePath, value);
                    // Clearing the errors before the read keeps a message from an earlier file or
                    // decrypt attempt from showing again.
                    _decryptionError = null;
                    _ioError = null;
                    this.Key = _reader.ReadFile(value, Encoding.UTF8);
                  
                }
                catch (Ec2AddInException )
                {
                    this.Key = null;
                    this.Password = null;
                    this.HasPasswordDecrypted = false;
                    _ioError = Resources.InstancePasswordViewModel_IOError;
                }
                finally
                {
                    Validate();
                }

            }
        }
        #endregion


        /// <summary>
        /// Runs the base validation first, then writes any stored error into the indexer on top of
        /// it, and raises IsValid and Error so bindings refresh.
        /// </summary>
        protected override void Validate()
        {
            base.Validate();
            //update on errors
            if (_decryptionError != null)
            {
                this["Key"] = _decryptionError;
                RaisePropertyChanged("IsValid");
                RaisePropertyChanged("Error");
            }
            if (_ioError != null)
            {
                this["KeyFilePath"] = _ioError;
                RaisePropertyChanged("IsValid");
                RaisePropertyChanged("Error");
            }
            //repaint if valid
            if (IsValid)
            {
                RaisePropertyChanged("IsValid");
            }

        }


        public void Dispose()
        {
            
        }
    }
}
