/*
 * Backs a dialog that asks for the password of a stored site and labels its two fields by the
 * site's protocol. S3 gets key wording for both fields, Azure only for the secret field, and every
 * other protocol gets login and password wording. The protocol is resolved once in the
 * constructor, and the window passed in is subscribed for DPI changes so TextFormattingMode is
 * announced again. The OK command only sets CloseWindow to true and raises its change.
 */
using System;
using System.Windows.Media;
using FTP.Managers;
using SybeTra.Mvvm.Commands;
using FTP.Resources.Local;
using FTP.Controls;
using FTP.Data;

namespace FTP.ViewModel.General
{
    public class AskPasswordViewModel : ViewModelBase
    {
        #region Fields

        private Site _site;
        private RelayCommand _okayCommand;
        private Protocol _protocol;

        #endregion

        #region Constructor

        public AskPasswordViewModel(Site site, DpiAwareWindow associatedWindow)
        {
            _site = site;
            // Resolved once here, so Site.Protocol is not read again and changing it on the site
            // later leaves the labels as they were.
            _protocol = ProtocolFactory.ForName(_site.Protocol);

            // Both site and associatedWindow must be non-null, because both are dereferenced in
            // this constructor.
            AssociatedWindow = associatedWindow;
            AssociatedWindow.DpiChanged += AssociatedWindow_DpiChanged;
        }

        #endregion

        #region Properties

        public DpiAwareWindow AssociatedWindow { get; private set; }

        public TextFormattingMode TextFormattingMode
        {
            get
            {
                if (AssociatedWindow.Scaling == 100)
                    return TextFormattingMode.Display;

                return TextFormattingMode.Ideal;
            }
        }

        public String Password { get; set; }

        public String Name
        {
            // Falls back to the URL when the site name is null or empty; both branches use the
            // same format string.
            get { return (String.IsNullOrEmpty(_site.Name)) ? String.Format(Strings.askPassword_site, _site.Url) : String.Format(Strings.askPassword_site, _site.Name); }
        }

        public String Login
        {
            get { return _site.Login; }
        }

        public String DisplayLogin
        {
            get
            {
                if (_protocol.Equals(Protocol.S3))
                    return Strings.account_s3AccessKey;

                return Strings.account_login;
            }
        }

        public String DisplayPassword
        {
            get
            {
                if (_protocol.Equals(Protocol.S3))
                    return Strings.account_s3SecretKey;
                else if (_protocol.Equals(Protocol.Azure))
                    return Strings.account_azureAccessKey;

                return Strings.account_password;
            }
        }

        public Boolean? CloseWindow { get; set; }

        #endregion

        #region Commands

        public RelayCommand OKCommand
        {
            get
            {
                return _okayCommand ?? (_okayCommand = new RelayCommand(() => ValidateOnOk(),
                                                                           () => true));
            }
        }

        #endregion

        #region Events

        void AssociatedWindow_DpiChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("TextFormattingMode");
        }

        #endregion

        #region Methods

        private void ValidateOnOk()
        {
            // The auto-property setter raises nothing, so the change is announced by hand after
            // the value is set.
            CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }

        #endregion
    }
}
