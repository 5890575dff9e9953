/*
 * Backs a dialog that asks for the passphrase of the key at the path given to the constructor. The
 * OK command sets CloseWindow to true and announces it, and the DPI scaling of the window reported
 * through AssociatedWindow drives TextFormattingMode.
 */
using SybeTra.Mvvm.Commands;
using FTP.Controls;
using FTP.Resources.Local;
using System;
using System.Windows.Media;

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
            // AskEachTime always starts false, while ShowAskEachTime is fixed at construction
            // because its setter is private.
            AskEachTime = false;
            ShowAskEachTime = showAskEachTime;
        }

        public DpiAwareWindow AssociatedWindow
        {
            get { return _associatedWindow; }
            set
            {
                // Only the first assignment is kept and subscribed, so the handler is never
                // attached twice and later values are ignored; assigning null while unset throws
                // on the event subscription.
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
                // Display is used until a window is attached, or at exactly 100 scaling; any other
                // scaling, such as 125, gives Ideal.
                if (AssociatedWindow == null || AssociatedWindow.Scaling == 100)
                    return TextFormattingMode.Display;

                return TextFormattingMode.Ideal;
            }
        }


        public String Passphrase { get; set; }

        public Boolean ShowAskEachTime { get; private set; }

        public String SpecifiedKey
        {
            get { return String.Format(Strings.askPassphrase_text, _keyPath); }
        }

        public Boolean AskEachTime { get; set; }

        public Boolean? CloseWindow { get; set; }

        public RelayCommand OKCommand
        {
            get { return _okayCommand ?? (_okayCommand = new RelayCommand(() => ValidateOnOk(), () => true)); }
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
