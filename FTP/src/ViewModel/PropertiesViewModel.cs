/*
 * Backs a properties dialog for one file-browser element. It derives the location, owner, date
 * text and whether rights are shown from the protocol named by the connector's site. The OK
 * command resolves rename conflicts on the UI thread, then renames and/or updates permissions on a
 * background task. Afterwards, on the main thread, it either closes the window or rolls back the
 * edits and reports the error. Closing is signalled by setting CloseWindow and raising its
 * notification. Locale messages and DPI changes of the associated window re-raise the affected
 * bound properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FTP.Data;
using SybeTra.Mvvm.Commands;
using FTP.Shared;
using SybeTra.Mvvm.Messenger;
using FTP.Messages;
using FTP.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;

namespace FTP.ViewModel
{
    public class PropertiesViewModel : ViewModelBase
    {
        private Connector _connector;
        private Protocol _protocol;
        private ElementViewModel _element;

        private RelayCommand _okayCommand;
        private RelayCommand _closeCommand;
        private FSRight _currentRights;

        /// <summary>
        /// ViewProperties is set to true here, and in this class it is cleared only by a successful
        /// OK. _currentRights is a separate FSRight built from the element's rights at open time.
        /// It is later compared with the edited rights to detect a change and is used to restore
        /// them after a failure.
        /// </summary>
        public PropertiesViewModel(ElementViewModel element, ViewModelBase masterViewModel, Connector connector, DpiAwareWindow associatedWindow)
        {
            _connector = connector;
            _element = element;
            MasterViewModel = masterViewModel;
            CloseWindow = null;
            _element.ViewProperties = true;

            _protocol = ProtocolFactory.ForName(_connector.Site.Protocol);
            _currentRights = new FSRight(_element.Element.Right);

            MessageAggregator.Default.Subscribe<LocalFormatChangedMessage>(this, OnLocalChanged);

            AssociatedWindow = associatedWindow;
            AssociatedWindow.DpiChanged += AssociatedWindow_DPIChanged;

        }

        public DpiAwareWindow AssociatedWindow { get; }

        /// <summary>
        /// Display formatting is used only at 100 scaling and Ideal otherwise; the value is
        /// re-raised whenever the window's DPI changes.
        /// </summary>
        public TextFormattingMode TextFormattingMode
        {
            get
            {
                if (this.AssociatedWindow.Scaling == 100)
                {
                    return TextFormattingMode.Display;
                }
                else
                {
                    return TextFormattingMode.Ideal;
                }
            }
        }

        /// <summary>
        /// Null while the dialog is open and true to request closing; the property does not notify
        /// by itself, so both close paths raise CloseWindow manually.
        /// </summary>
        public bool? CloseWindow
        {
            get;
            set;
        }

        public ElementViewModel Element
        {
            get { return _element; }
        }

        public Connector Connector
        {
            get { return _connector; }
        }

        public string ModifiedDate
        {
            get
            {
                // DateTime.MinValue stands for no known date and shows as empty text; "f" formats
                // a long date with a short time in the current culture.
                if (this.Element.Element.ModificationDate == DateTime.MinValue)
                {
                    return string.Empty;
                }
                else
                {
                    return Element.Element.ModificationDate.ToString("f");
                }
            }
        }

        public string Location
        {
            get
            {
                if (_protocol.Equals(Protocol.Azure))
                {
                    if (this.Element.IsContainer)
                    {
                        return String.Format("{0}://{1}.{2}/{3}", _protocol.Scheme, _connector.Site.Login,
                            _protocol.DefaultUrl, this.Element.Name);
                    }
                    else
                    {
                        return String.Format("{0}://{1}.{2}/{3}", _protocol.Scheme, _connector.Site.Login, 
                            _protocol.DefaultUrl, this.Element.Element.FullPath.Substring(1));
                    }
                }
                else if (_protocol.Equals(Protocol.S3))
                {
                    if (this.Element.IsBucket)
                    {
                        return String.Format("{0}://{1}.{2}", _protocol.Scheme, this.Element.Name, 
                            _protocol.DefaultUrl);
                    }
                    S3Connector s3Connector = _connector as S3Connector;
                    if (this.Element.IsFolder)
                    {
                        // The prefix already ends with the folder's separator.
                        return String.Format("{0}://{1}.{2}/{3}", _protocol.Scheme, 
                            s3Connector.GetBucketName(this.Element.Element), _protocol.DefaultUrl, s3Connector.GetPrefix(this.Element.Element));
                    }
                    else
                    {
                        string path = s3Connector.GetPrefix(this.Element.Element);
                        return String.Format("{0}://{1}.{2}/{3}", _protocol.Scheme, 
                            s3Connector.GetBucketName(this.Element.Element),
                            _protocol.DefaultUrl, path.Substring(0, path.Length - 1));
                    }
                }
                else
                {
                    return String.Format("{0}://{1}@{2}{3}", _protocol.Scheme, _connector.Site.Login,
                        _connector.Site.Url, this.Element.Element.FullPath);
                }
            }
        }

        public string Owner
        {
            get
            {
                // When protocol is Amazon, Owner is calculated
                // Except for folder, we don't have an owner
                if (_protocol.Equals(Protocol.S3))
                {
                    if (this.Element.IsFolder && !this.Element.IsBucket)
                    {
                        return string.Empty;
                    }
                    // For S3 items other than non-bucket folders, the owner is the second value of
                    // the S3Owner tuple.
                    return this.Element.Element.S3Owner.Item2;
                }
                else
                {
                    return this.Element.Element.Owner;
                }
            }
        }

        public string Group
        {
            get { return _element.Element.Group; }
        }

        #region OkCommand

        public RelayCommand OKCommand
        {
            get
            {
                if (_okayCommand == null)
                {
                    _okayCommand = new RelayCommand(() => ValidateOnOk(), () => true);
                }
                return _okayCommand;
            }
        }

        #endregion

        #region CancelCommand

        public RelayCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(() => Close(), () => true);
                }
                return _closeCommand;
            }
        }
        #endregion

        /// <summary>
        /// Rights are hidden in three cases: an Azure element whose rights print as "0", an S3
        /// folder whose parent is not the connector's root, and an FTP server typed Other. Every
        /// other case shows them.
        /// </summary>
        public bool ShowRights
        {
            get
            {
                if (_protocol.Equals(Protocol.Azure) && this._element.Element.Right.ToString() == "0")
                {
                    return false;
                }

                if (_protocol.Equals(Protocol.S3) && _element.IsFolder && !ReferenceEquals(_element.Element.Parent, _connector.RootPwd))
                {
                    return false;
                }

                if (_protocol.Equals(Protocol.Ftp) && (_connector as FtpConnector).ServerType == FtpServerType.Other)
                {
                    return false;
                }

                return true;
            }

        }

        private void AssociatedWindow_DPIChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("TextFormattingMode");
        }

        private void OnLocalChanged(LocalFormatChangedMessage m)
        {
            OnPropertyChanged("ModifiedDate");
        }

        private void Close()
        {
            this.CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }

        /// <summary>
        /// A rename is detected by comparing the edited Rename text with Name. A permission update
        /// is detected by comparing the snapshot with the current rights. If the conflict
        /// resolution result has no entry for this element, the rename is dropped and the edit text
        /// reverted. Both flags are fixed before the task starts, and the task still runs and
        /// closes the window when neither is set.
        /// </summary>
        private void ValidateOnOk()
        {
            FileBrowserViewModel fbvm = this.MasterViewModel as FileBrowserViewModel;
            fbvm.SetCursor(Cursors.AppStarting);

            bool rename = this.Element.Name != this.Element.Rename;
            bool updatePermissions = !_currentRights.Equals(this.Element.Element.Right);
            string newName = string.Empty;

            if (rename)
            {
                RenameDuplicateChecker rdc = new RenameDuplicateChecker();
                List<ElementViewModel> elementToCheck = new List<ElementViewModel>();
                elementToCheck.Add(this.Element);
                if (!rdc.AskUserToResolveConflict(elementToCheck, fbvm.Elements.ToList(), this.Element.Name, this.Element.Rename)
                    .TryGetValue(this.Element, out newName))
                {
                    rename = false;
                    this.Element.Rename = this.Element.Name;
                }

            }

            // The connector calls run on a background task so the UI thread is not blocked.
            Task.Factory.StartNew(() =>
            {
                if (rename)
                {
                    if (this.Element.IsFolder)
                    {
                        _connector.RenameDir(this.Element.Element as FSFolder, newName, true);
                    }
                    else
                    {
                        _connector.RenameFile(this.Element.Element as FSFile, newName, true);
                    }

                    // Name changes only after the connector rename returns without throwing.
                    this.Element.Name = newName;
                }

                if (updatePermissions)
                {
                    _connector.SetPermissions(this.Element.Element, this.Element.Element.Right.ToString(), true);
                }

            }).ContinueWith(c =>
            {
                // The continuation runs whether the task failed or not. Flattened exceptions are
                // each handled, and returning true stops anything from being rethrown. Each one is
                // reported on the main thread, and the rename text and rights are restored from
                // Name and the snapshot, leaving the dialog open.
                if (c.Exception != null)
                {
                    c.Exception.Flatten().Handle(ex =>
                    {
                        Tools.PerformOnMainThread(() =>
                        {
                            ErrorService es = new ErrorService();
                            es.UserFriendlyException(ex);
                            fbvm.SetCursor(System.Windows.Input.Cursors.Arrow);
                            this.Element.Rename = this.Element.Name;
                            this.Element.Element.Right = new FSRight(_currentRights);
                            OnPropertyChanged("Element");
                        });
                        return true;
                    });
                }
                else
                {
                    // On success, UI state is touched only on the main thread: the window is
                    // closed, ViewProperties is cleared and the cursor is restored.
                    Tools.PerformOnMainThread(() =>
                    {
                        CloseWindow = true;
                        _element.ViewProperties = false;
                        OnPropertyChanged("CloseWindow");
                        fbvm.SetCursor(Cursors.Arrow);
                    });
                }
            });
        }
    }
}
