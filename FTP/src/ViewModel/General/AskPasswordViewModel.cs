/*
 * Backs a password prompt for one stored site. The constructor resolves the site's protocol name
 * to a Protocol once, and the label properties pick S3, Azure or generic wording from it. Name
 * puts the site name into the prompt, or the URL when the name is null or empty. The window passed
 * in is subscribed to at once, so it must not be null. DPI changes re-raise TextFormattingMode,
 * and the OK command sets CloseWindow to true and notifies bindings.
 */
using FTP.Controls;
using SybeTra.Mvvm.Commands;
using FTP.Data;
using FTP.Managers;
using FTP.Resources.Local;
using System;
using System.Windows.Media;

namespace FTP.ViewModel.General
{
  public class AskPasswordViewModel : ViewModelBase
  {
    private Site _site;
    private RelayCommand _okayCommand;
    private FTP.Data.Protocol _protocol;

    public AskPasswordViewModel(Site site, DpiAwareWindow associatedWindow)
    {
      _site = site;

      // Resolved once here, so DisplayLogin and DisplayPassword compare against the same object
      // and do no lookup on each read.
      FTP.Data.Protocol protocol = ProtocolFactory.ForName(_site.Protocol);
      _protocol = protocol;

      AssociatedWindow = associatedWindow;
      AssociatedWindow.DpiChanged += AssociatedWindow_DpiChanged;
    }

    public DpiAwareWindow AssociatedWindow { get; }

    public TextFormattingMode TextFormattingMode
    {
      get
      {
        // Only a scaling of exactly 100 gets Display formatting; 125 or 150 get Ideal.
        if (AssociatedWindow.Scaling == 100)
          return TextFormattingMode.Display;
        return TextFormattingMode.Ideal;
      }
    }

    public string Password
    {
      get;
      set;
    }

    public string Name
    {
      get
      {
        if (string.IsNullOrEmpty(_site.Name))
          return string.Format(Strings.askPassword_site, _site.Url);

        return string.Format(Strings.askPassword_site, _site.Name);
      }
    }

    public string Login
    {
      get { return _site.Login; }
    }

    public string DisplayLogin
    {
      get
      {
        // Azure is not checked here, so an Azure site shows the generic login label but the Azure
        // key label for the password.
        if (_protocol.Equals(FTP.Data.Protocol.S3))
          return Strings.account_s3AccessKey;
        return Strings.account_login;
      }
    }

    public string DisplayPassword
    {
      get
      {
        if (_protocol.Equals(FTP.Data.Protocol.S3))
          return Strings.account_s3SecretKey;
        // For S3 this branch is never reached, because the secret-key label was already returned
        // above.
        if (_protocol.Equals(FTP.Data.Protocol.Azure))
          return Strings.account_azureAccessKey;
        return Strings.account_password;
      }
    }

    public bool? CloseWindow { get; set; }
    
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
    
    private void AssociatedWindow_DpiChanged(object sender, EventArgs e)
    {
      OnPropertyChanged("TextFormattingMode");
    }

    private void ValidateOnOk()
    {
      CloseWindow = true;
      OnPropertyChanged("CloseWindow");
    }
  }
}
