/*
 * Backs the transfers pane: passive mode, double-click transfer, conflict actions, bandwidth
 * limits and a list of cloud headers, all kept in the application settings. Bandwidth limits are
 * also pushed to the global transmission manager as they change, and a limit of zero counts as
 * off. The cloud headers are stored as Base64 text of a binary-serialized list. They are decoded
 * on first read through a binder that accepts only a fixed set of types, and every change to the
 * list re-encodes it into the setting.
 */
using SybeTra.Mvvm;
using FTP.Data;
using FTP.Properties;
using FTP.Resources.Local;
using FTP.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FTP.ViewModel.Preferences
{
    public class TransfersViewModel : PaneViewModel
    {
        #region Construction
        /// <summary>
        /// Null until CloudHeaders is first read; after that the same list instance is kept and
        /// watched for changes.
        /// </summary>
        private EventBindingList<CloudHeader> _cloudHeaders;

        public TransfersViewModel()
            : base()
        {
            Name = Strings.options_transfersTitle;
            Information = Strings.options_transfersInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_transfer.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_transfer_over.png";
        }
        #endregion

        #region Properties
        /// <summary>
        /// These simple setters write the setting only and raise no change notification.
        /// </summary>
        public bool UsePassiveMode
        {
            get { return Settings.Default.UsePassiveMode; }
            set { Settings.Default.UsePassiveMode = value; }
        }

        public bool TransferOnDoubleClick
        {
            get { return Settings.Default.TransferOnDoubleClick; }
            set { Settings.Default.TransferOnDoubleClick = value; }
        }

        public ConflictAutomaticAction OnDownloadConflict
        {
            get { return Settings.Default.OnDownloadConflict; }
            set { Settings.Default.OnDownloadConflict = value; }
        }

        public ConflictAutomaticAction OnUploadConflict
        {
            get { return Settings.Default.OnUploadConflict; }
            set { Settings.Default.OnUploadConflict = value; }
        }

        public int UploadBandwidthLimit
        {
            get { return Settings.Default.UploadBandwidthLimit; }
            set 
            { 
                Settings.Default.UploadBandwidthLimit = value;
                // Applied to the running transmission manager as well as stored.
                FTP.Data.TransmissionManager.GlobalTransmissionManager.Instance.UploadBandwidthLimit = value;
            }
        }

        public int DownloadBandwidthLimit
        {
            get { return Settings.Default.DownloadBandwidthLimit; }
            set 
            { 
                Settings.Default.DownloadBandwidthLimit = value;
                FTP.Data.TransmissionManager.GlobalTransmissionManager.Instance.DownloadBandwidthLimit = value;
            }
        }

        public bool EnableUploadBandwidthLimit
        {
            get
            {
                // Any non-zero limit counts as enabled; zero counts as disabled.
                if (UploadBandwidthLimit != 0)
                {
                    return true;
                }

                return false;
            }
            set
            {
                if (!value)
                {
                    UploadBandwidthLimit = 0;
                    OnPropertyChanged("UploadBandwidthLimit");
                }
                else
                {
                    // Enabling always sets the limit to 200, replacing any other stored non-zero
                    // value. Notifications are raised here because the limit setter raises none.
                    UploadBandwidthLimit = 200;
                    OnPropertyChanged("UploadBandwidthLimit");
                }

                OnPropertyChanged("EnableUploadBandwidthLimit");
            }
        }

        public bool EnableDownloadBandwidthLimit
        {
            get
            {
                // Same rules as the upload limit, applied to downloads.
                if (DownloadBandwidthLimit != 0)
                {
                    return true;
                }

                return false;
            }
            set
            {
                if (!value)
                {
                    DownloadBandwidthLimit = 0;
                    OnPropertyChanged("DownloadBandwidthLimit");
                }
                else
                {
                    DownloadBandwidthLimit = 200;
                    OnPropertyChanged("DownloadBandwidthLimit");
                }

                OnPropertyChanged("EnableDownloadBandwidthLimit");
            }
        }

        public EventBindingList<CloudHeader> CloudHeaders
        {
            get
            {
                if (_cloudHeaders == null)
                {
                    // An empty setting gives a new empty list. Otherwise the Base64 text is
                    // decoded and deserialized, and any type outside the binder's list makes
                    // Deserialize throw.
                    if (string.IsNullOrEmpty(Settings.Default.CloudHeaders))
                    {
                        _cloudHeaders = new EventBindingList<CloudHeader>();
                    }
                    else
                    {
                        using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(Settings.Default.CloudHeaders)))
                        {
                            var binaryFormatter = new BinaryFormatter { Binder = new CloudHeadersBinder() };
                            _cloudHeaders = (EventBindingList<CloudHeader>)binaryFormatter.Deserialize(memoryStream);
                        }
                    }

                    // Subscribed once, for both a new and a decoded list, so every change the list
                    // reports is written back through Save.
                    _cloudHeaders.ListChanged += CloudHeaders_ListChanged;
                }

                return _cloudHeaders;
            }
        }
        #endregion

        private void Save()
        {
            using (var memoryStream = new MemoryStream())
            {
                using (StreamReader sr = new StreamReader(memoryStream))
                {
                    var binaryFormatter = new BinaryFormatter();
                    // The whole list is serialized each time, then the stream is rewound so all of
                    // its bytes can be copied out for the Base64 text.
                    binaryFormatter.Serialize(memoryStream, this._cloudHeaders);
                    memoryStream.Position = 0;

                    var bytes = new byte[memoryStream.Length];
                    memoryStream.Read(bytes, 0, bytes.Length);

                    Settings.Default.CloudHeaders = Convert.ToBase64String(bytes);

                    // The setting is updated in memory and announced through a preference message.
                    OnPreferenceChanged("CloudHeaders");
                }
            }
        }

        void CloudHeaders_ListChanged(object sender, ListChangedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// The stored headers are read back as the header list and the types it holds, and as
        /// nothing else.
        /// </summary>
        private class CloudHeadersBinder : SerializationBinder
        {
            /// <summary>
            /// The header list type, the other collection and array forms of CloudHeader, and the
            /// other named types; a stored graph naming anything else is refused.
            /// </summary>
            private static readonly Type[] Allowed = { typeof(EventBindingList<CloudHeader>), typeof(BindingList<CloudHeader>), typeof(Collection<CloudHeader>), typeof(List<CloudHeader>), typeof(CloudHeader), typeof(CloudHeader[]), typeof(CloudType), typeof(HttpHeader) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolved from the recorded assembly and type name. An unresolvable name yields
                // null, which is not in the list and so is refused as well.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (Array.IndexOf(Allowed, type) < 0)
                {
                    throw new SerializationException("The stored headers hold an unexpected type: " + typeName);
                }
                return type;
            }
        }
    }
}
