namespace FTP.ViewModel.General
{
    using System.Windows.Input;
    using Messages;
    using Properties;
    using SybeTra.Mvvm.Commands;
    using SybeTra.Mvvm.Messenger;

    /// <summary>
    /// The screen of the first launch: automatic updates on or off, then the application starts.
    /// </summary>
    public class StartScreenViewModel : ViewModelBase
    {
        public StartScreenViewModel()
        {
            StartUsingCommand = new RelayCommand(StartUsing, () => true);
        }

        public bool CheckForUpdate
        {
            get { return Settings.Default.CheckForUpdate; }
            set
            {
                Settings.Default.CheckForUpdate = value;
                OnPropertyChanged("CheckForUpdate");
            }
        }

        public ICommand StartUsingCommand { get; private set; }

        private void StartUsing()
        {
            Settings.Default.HasBeenLaunchBefore = true;
            Settings.Default.Save();
            MessageAggregator.Default.Publish(new StartUsingApplicationMessage());
        }
    }
}
