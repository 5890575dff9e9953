namespace FTP.ViewModel.General {
    using System.Collections.ObjectModel;
    using System.Linq;
    using Data;
    using Messages;
    using Shared;
    using SybeTra.Mvvm.Messenger;

    /// <summary>
    /// The status bar of a tab: the state of the connection, the status lines addressed to it (the
    /// most urgent, then the newest, is shown) and the transfers of the tab.
    /// </summary>
    public class StatusBarViewModel : ViewModelBase {
        Status _status = Status.Idle;
        bool _isConnected;
        bool _isDownloadDetailChecked;

        public StatusBarViewModel(FileTransmissionManager transmissionManager) {
            Lines = new ObservableCollection<StatusTextMessage>();
            DownloadManager = new DownloadManagerViewModel(transmissionManager, this);
            MessageAggregator.Default.Subscribe<ChangeStatusMessage>(this, OnChangeStatus);
            MessageAggregator.Default.Subscribe<StatusTextMessage>(this, OnStatusText);
        }

        public DownloadManagerViewModel DownloadManager { get; private set; }

        public ObservableCollection<StatusTextMessage> Lines { get; private set; }

        public string Text {
            get {
                var line = Lines.OrderByDescending(l => l.Priority).FirstOrDefault();
                return line == null ? string.Empty : line.Text;
            }
        }

        public Status Status {
            get { return _status; }
            private set {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public bool IsConnected {
            get { return _isConnected; }
            set {
                _isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        public bool IsDownloadDetailChecked {
            get { return _isDownloadDetailChecked; }
            set {
                _isDownloadDetailChecked = value;
                OnPropertyChanged("IsDownloadDetailChecked");
            }
        }

        void OnChangeStatus(ChangeStatusMessage m) {
            if (m.Target == this) {
                Tools.PerformOnMainThread(() => Status = m.Status);
            }
        }

        void OnStatusText(StatusTextMessage m) {
            if (m.Target != this) {
                return;
            }
            Tools.PerformOnMainThread(() => {
                var line = Lines.FirstOrDefault(l => l.Id == m.Id);
                switch (m.ActionType) {
                    case TextMessageActionType.Add:
                        Lines.Insert(0, m);
                        break;
                    case TextMessageActionType.Edit:
                        if (line != null) {
                            Lines[Lines.IndexOf(line)] = new StatusTextMessage(line.Sender, this, line.Id, line.Priority, m.Text, line.ActionType);
                        }
                        break;
                    case TextMessageActionType.Remove:
                        Lines.Remove(line);
                        break;
                    case TextMessageActionType.Clear:
                        Lines.Clear();
                        break;
                }
                OnPropertyChanged("Text");
            });
        }

        protected override void OnDispose() {
            MessageAggregator.Default.Unsubscribe(this);
        }
    }
}
