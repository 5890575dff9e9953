/*
 * Backs a dialog that asks for the passphrase of a key file. It formats the key path into the
 * prompt text and holds the typed passphrase and the "ask each time" choice. The OK command
 * signals the window to close by setting CloseWindow and raising its change notification. The
 * first window assigned to AssociatedWindow has its DPI changes forwarded as a TextFormattingMode
 * change.
 */
using System;
using System.Windows.Media;
using SybeTra.Mvvm.Commands;
using FTP.Controls;
using FTP.Resources.Local;

namespace FTP.ViewModel.General
{
  public class AskPassphraseViewModel : ViewModelBase
  {
    private string _keyPath;
    private RelayCommand _okayCommand;
    private DpiAwareWindow _associatedWindow;

    public AskPassphraseViewModel(string keyPath, bool showAskEachTime = true)
    {
      _keyPath = keyPath;
      // AskEachTime always starts unchecked; the constructor argument only decides whether the
      // option is shown.
      AskEachTime = false;
      ShowAskEachTime = showAskEachTime;
    }

    public DpiAwareWindow AssociatedWindow
    {
      get { return _associatedWindow; }
      set
      {
        // Only the first window is kept, so DpiChanged is subscribed at most once and later
        // assignments are ignored.
        if (_associatedWindow == null)
        {
          _associatedWindow = value;
          _associatedWindow.DpiChanged += associatedWindow_DpiChanged;
        }
      }
    }

    public TextFormattingMode TextFormattingMode
    {
      get
      {
        // With no window yet, text uses Display mode, as at exactly 100% scaling; any other
        // scaling, such as 125, switches to Ideal.
        if (AssociatedWindow == null || AssociatedWindow.Scaling == 100)
          return TextFormattingMode.Display;
        return TextFormattingMode.Ideal;
      }
    }

    public string Passphrase { get; set; }

    public bool ShowAskEachTime { get; private set; }

    public string SpecifiedKey
    {
      get { return string.Format(Strings.askPassphrase_text, _keyPath); }
    }

    public bool AskEachTime { get; set; }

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

    private void associatedWindow_DpiChanged(object sender, EventArgs e)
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
