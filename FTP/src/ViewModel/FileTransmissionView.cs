/*
 * Tracks one transfer in a tree of transfers and turns its events into display state: status text,
 * percent, state flags and progress bar brushes. The start, data, finish, error, pause, resume and
 * cancel handlers update this item. Bytes are also added to every ancestor through Parent, and the
 * master DownloadManagerViewModel is told about data, finish, error and cancel. Ancestors' Paused
 * and NodeFinished are recomputed from their children when a child pauses or finishes, and cleared
 * up the chain when a child resumes. The remaining-time estimate uses per-instance samples taken
 * at most once per second, with a smoothing ratio shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SybeTra.Mvvm.Commands;
using System.Windows;
using FTP.Data;
using FTP.Shared;
using System.Windows.Media;
using System.ComponentModel;

namespace FTP.ViewModel
{
    /// <summary>
    /// One speed sample: the moment it was taken and the cumulative Transferred count at that
    /// moment, not the bytes moved since the previous sample.
    /// </summary>
    public class DataTransferEvent
    {
        public DateTime Time { get; set; }
        public long Bytes { get; set; }
    }

    public class FileTransmissionViewModel : ViewModelBase
    {
        #region Private Memebers

        /// <summary>
        /// The brushes are static, so every item shares the same brush instances; pending items
        /// reuse the ok brushes and look the same as active ones.
        /// </summary>
        private static Brush _okForeBrush = new SolidColorBrush(Color.FromRgb(0x00, 0xB8, 0x54));
        private static Brush _okBackBrush = new SolidColorBrush(Color.FromRgb(0xB0, 0xE7, 0xC9));
        private static Brush _pendingForeBrush = _okForeBrush;
        private static Brush _pendingBackBrush = _okBackBrush;

        private static Brush _pauseForeBrush = new SolidColorBrush(Color.FromRgb(0x7C, 0x7C, 0x7C));
        private static Brush _pauseBackBrush = new SolidColorBrush(Color.FromRgb(0xCF, 0xCF, 0xCF));

        private static Brush _errorForeBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0x00, 0x00));
        private static Brush _errorBackBrush = new SolidColorBrush(Color.FromRgb(0xE8, 0xC6, 0xCB));

        private static Brush _cancelForeBrush = _pauseBackBrush;
        private static Brush _cancelBackBrush = _pauseBackBrush;

        /// <summary>
        /// Weight given to the instantaneous speed when blending it with the average speed; being
        /// public and static, a change affects every item's next estimate. With 0.8, instant 100
        /// B/ms and average 50 B/ms blend to 0.8*100 + 0.2*50 = 90 B/ms.
        /// </summary>
        public static double EstimatedTimeSmoothRatio = 0.8;

        private long _transferred;

        private bool _openWhenFinished;
        private Brush _progressBarForeColor;
        private Brush _progressBarBackColor;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _paused = false;
        private bool _canceled = false;
        private ObservableCollection<FileTransmissionViewModel> _children;
        private int _depth;
        private bool _isPending;
        private bool _error;
        private string _errorMessage;
        private bool _nodeFinished = false;

        private TransferType _transferType;
        private long _totalToTransfer;
        private FileTransmission _transfer;

        /// <summary>
        /// Minimum gap between speed samples; data events arriving sooner only add bytes and leave
        /// the estimate unchanged.
        /// </summary>
        const int _UpdateSpeedDelay = 1000; // Time in ms between each speed update

        /// <summary>
        /// Between updates this holds a single sample: each update adds one and, once there are
        /// two, computes the speeds and drops the older one.
        /// </summary>
        private List<DataTransferEvent> _transferHistory;
        private TimeSpan _remainingTime;
        /// <summary>
        /// Stays DateTime.MinValue until a start or resume sets it; Transferring and the enqueued
        /// status text both depend on that.
        /// </summary>
        private DateTime _startedAt;
        private DateTime _lastRefreshTime;
        /// <summary>
        /// Bytes already done at the last start or resume, so the average speed counts only bytes
        /// moved since then.
        /// </summary>
        private long _transferredAtStart;

        #endregion Private Memebers

        #region Public Properties

        public long Transferred
        {
            get
            {
                return _transferred;
            }
            set
            {
                if (_transferred != value)
                {
                    _transferred = value;
                    // Notifications fire only while transferring or finished, so byte changes on a
                    // paused, errored or never-started item refresh nothing bound. Both checks
                    // read the new value, so the update that reaches TotalToTransfer passes
                    // through Finished.
                    if (Transferring || Finished)
                    {
                        OnPropertyChanged("Transferred");
                        OnPropertyChanged("Progress");
                        OnPropertyChanged("StatusString");
                        OnPropertyChanged("Transferring");
                        OnPropertyChanged("Finished");

                    }
                }
            }
        }

        public bool OpenWhenFinished
        {
            get
            {
                return _openWhenFinished;
            }
            set
            {
                if (_openWhenFinished != value)
                {
                    _openWhenFinished = value;
                    OnPropertyChanged("OpenWhenFinished");
                }
            }
        }

        public Brush ProgressBarForeColor
        {
            get { return _progressBarForeColor; }
            set
            {
                if (_progressBarForeColor != value)
                {
                    _progressBarForeColor = value;
                    OnPropertyChanged("ProgressBarForeColor");
                }
            }
        }

        public Brush ProgressBarBackColor
        {
            get { return _progressBarBackColor; }
            set
            {
                if (_progressBarBackColor != value)
                {
                    _progressBarBackColor = value;
                    OnPropertyChanged("ProgressBarBackColor");
                }
            }
        }

        public string StatusString
        {
            get
            {
                // Branch order decides which state wins: a finished item beats paused, paused
                // beats error, and error beats pending. Only a leaf shows a time estimate, because
                // parents receive bytes through Transferred and never run
                // CalculateSpeedAndRemainingTime, so their _remainingTime is never computed.
                if (this.TotalToTransfer == 0)
                {
                    return string.Empty;
                }
                else if (this.Finished && (this.Transferred > 0))
                {
                    return String.Format(Resources.Local.Strings.download_completed, Tools.FormatFileSize(this.TotalToTransfer), (this.TransferType == TransferType.Upload) ? Resources.Local.Strings.download_uploaded : Resources.Local.Strings.download_downloaded);
                }
                else if (this.Paused)
                {
                    if (this.Transferred > 0)
                    {
                        return String.Format(Resources.Local.Strings.download_paused, Tools.FormatFileSize(this.Transferred), (this.TransferType == TransferType.Upload) ? Resources.Local.Strings.download_uploaded : Resources.Local.Strings.download_downloaded);
                    }
                    else
                    {
                        return Resources.Local.Strings.download_pausedNoDetail;
                    }
                }
                else if (this.Error)
                {
                    return String.Format(Resources.Local.Strings.download_error, this.ErrorMessage);
                }
                else if (this.IsPending)
                {
                    return Resources.Local.Strings.download_discovering;
                }
                else if (this.Canceled)
                {
                    return String.Format(Resources.Local.Strings.download_canceled, Tools.FormatFileSize(this.Transferred), (this.TransferType == TransferType.Upload) ? Resources.Local.Strings.download_uploaded : Resources.Local.Strings.download_downloaded);
                }
                else if (this.Transferred == 0 && this.TotalToTransfer > 0 && this.StartedAt == DateTime.MinValue)
                {
                    return String.Format(Resources.Local.Strings.download_enqueued, Tools.FormatFileSize(this.TotalToTransfer));
                }
                else if (this.Children != null && this.Children.Count > 0)
                {
                    return String.Format(Resources.Local.Strings.download_transferred, Tools.FormatFileSize(this.Transferred), (this.TransferType == TransferType.Upload) ? Resources.Local.Strings.download_uploaded : Resources.Local.Strings.download_downloaded, Tools.FormatFileSize(this.TotalToTransfer));
                }
                else
                {
                    return String.Format(Resources.Local.Strings.download_transferredAndEstimate, Tools.FormatFileSize(this.Transferred), (this.TransferType == TransferType.Upload) ? Resources.Local.Strings.download_uploaded : Resources.Local.Strings.download_downloaded, Tools.FormatFileSize(this.TotalToTransfer),Tools.FormatTimeSpan(_remainingTime));
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Percentage from 0 to 100, computed in double to avoid integer truncation; 512 of 2048
        /// bytes gives 25. A zero total reports 100.
        /// </summary>
        public double Progress
        {
            get
            {
                if (this.TotalToTransfer == 0)
                {
                    return 100;
                }
                else
                {
                    return (double)this.Transferred / (double)this.TotalToTransfer * 100;
                }
            }
        }

        public bool Finished
        {
            get
            {
                // Finished is derived and never stored: a canceled, errored or paused item is
                // never finished, even with all bytes in. A zero total with nothing flagged counts
                // as finished.
                return !this._canceled && !this._error && !this._paused && this._transferred == this.TotalToTransfer;
            }
        }

        public bool Paused
        {
            get
            {
                return _paused;
            }
            // There is no change check, so every assignment recolours the bar and notifies.
            // Assigning false also restarts the speed window, so paused time stays out of the
            // average. This includes the false values that children write into their parents.
            protected set
            {
                _paused = value;
                if (_paused)
                {
                    ProgressBarForeColor = _pauseForeBrush;
                    ProgressBarBackColor = _pauseBackBrush;
                }
                else
                {
                    ProgressBarForeColor = _okForeBrush;
                    ProgressBarBackColor = _okBackBrush;

                    StartedAt = DateTime.Now;
                    InitializeTransferHistory();

                }
                OnPropertyChanged("Paused");
                OnPropertyChanged("StatusString");
            }
        }

        public bool Canceled
        {
            get
            {
                return _canceled;
            }
            protected set
            {
                _canceled = value;
                if (_canceled)
                {
                    ProgressBarForeColor = _cancelForeBrush;
                    ProgressBarBackColor = _cancelBackBrush;
                }
                OnPropertyChanged("Canceled");
                OnPropertyChanged("StatusString");
            }
        }

        public bool Transferring
        {
            get
            {
                // An item is transferring once it has a start time, as long as it is not paused,
                // errored, canceled or finished.
                return (this.StartedAt != DateTime.MinValue) && (_paused == false) && (_error == false) && (_canceled == false) && !this.Finished;
            }
        }

        public ObservableCollection<FileTransmissionViewModel> Children
        {
            get { return _children; }
            set
            {
                if (_children != value)
                {
                    _children = value;
                    OnPropertyChanged("Children");
                }
            }
        }

        public int Depth
        {
            get { return _depth; }
        }

        public bool IsPending
        {
            get { return _isPending; }
            set
            {
                if (_isPending != value)
                {
                    _isPending = value;
                    OnPropertyChanged("IsPending");
                    OnPropertyChanged("StatusString");
                }
            }
        }

        public bool Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                if (_error)
                {
                    ProgressBarForeColor = _errorForeBrush;
                    ProgressBarBackColor = _errorBackBrush;
                }
                OnPropertyChanged("Error");
                OnPropertyChanged("StatusString");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public FileTransmissionViewModel Parent
        {
            get;
            set;
        }

        public bool NodeFinished
        {
            get
            {
                // A leaf, one whose model has no children, answers from Finished. A container
                // answers from the flag that its children's TransferFinished sets.
                if (this.Transfer.Children == null || this.Transfer.Children.Count == 0)
                {
                    return this.Finished;
                }
                return _nodeFinished;
            }
            set { _nodeFinished = value; }
        }

        public TransferType TransferType
        {
            get { return _transferType; }
            set { _transferType = value; }
        }

        public long TotalToTransfer
        {
            get { return _totalToTransfer; }
            set { _totalToTransfer = value; }
        }

        public FileTransmission Transfer
        {
            get { return _transfer; }
            set { _transfer = value; }
        }

        public DateTime StartedAt
        {
            get { return _startedAt; }
            set { _startedAt = value; }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Depth counts ParentTransmission links on the model, not on Parent, which is assigned
        /// from outside. StartedAt is left at MinValue, so the item reads as enqueued until
        /// TransferStarted runs.
        /// </summary>
        public FileTransmissionViewModel(FileTransmission transfer, DownloadManagerViewModel masterVm)
            : base()
        {
            _children = new ObservableCollection<FileTransmissionViewModel>();

            _transferHistory = new List<DataTransferEvent>();

            this.MasterViewModel = masterVm;
            this.TransferType = transfer.TransferType;
            this.TotalToTransfer = transfer.TotalToTransfer;
            this.Transfer = transfer;

            _depth = 0;
            FileTransmission currentNode = Transfer;
            while (currentNode.ParentTransmission != null)
            {
                _depth++;
                currentNode = currentNode.ParentTransmission;
            }

            OnPropertyChanged("Depth");

            this.ProgressBarForeColor = _pendingForeBrush;
            this.ProgressBarBackColor = _pendingBackBrush;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The amount is added to this item and to each ancestor through Parent. Each ancestor's
        /// setter decides for itself whether to notify. The speed estimate is updated only for this
        /// item.
        /// </summary>
        public void DataTransferred(object sender, DataTransmissionEventArgs e)
        {

            this.Transferred += e.AmountTransferred;

            CalculateSpeedAndRemainingTime(e);

            FileTransmissionViewModel item = Parent;
            if (item != null)
            {
                while (item != null)
                {
                    item.Transferred += e.AmountTransferred;
                    item = item.Parent;
                }
            }

            (this.MasterViewModel as DownloadManagerViewModel).DataTransferred(e.AmountTransferred, this);

        }

        /// <summary>
        /// Speeds are in bytes per millisecond. Example: total 10,000,000 bytes, 4,000,000
        /// transferred 5000 ms after starting from 0, gives an average of 800. If the last sample
        /// was 3,000,000 taken 1000 ms ago, the instant speed is 1000. Blended, that gives 0.8*1000
        /// + 0.2*800 = 960. Remaining time is 6,000,000 / 960 = 6250 ms.
        /// </summary>
        private void CalculateSpeedAndRemainingTime(DataTransmissionEventArgs e)
        {
            DateTime currentTime = DateTime.Now;
            double msSinceLastRefresh = currentTime.Subtract(_lastRefreshTime).TotalMilliseconds;

            // Before the first start, _lastRefreshTime is still its default, so the first data
            // event always takes a sample.
            if (msSinceLastRefresh > _UpdateSpeedDelay)
            {
                // Update transfer history
                _transferHistory.Add(new DataTransferEvent() { Time = currentTime, Bytes = this.Transferred });

                //Update remaining time
                if (_transferHistory.Count > 1)
                {
                    double averageSpeed, instantSpeed, smoothedSpeed;

                    // The byte difference is computed as a long and then divided by the elapsed
                    // milliseconds as a double.
                    averageSpeed = (this.Transferred - _transferredAtStart) / (currentTime.Subtract(this.StartedAt).TotalMilliseconds);
                    instantSpeed = (_transferHistory.Last().Bytes - _transferHistory[_transferHistory.Count - 2].Bytes) / msSinceLastRefresh;
                    smoothedSpeed = FileTransmissionViewModel.EstimatedTimeSmoothRatio * instantSpeed + (1 - FileTransmissionViewModel.EstimatedTimeSmoothRatio) * averageSpeed;

                    _remainingTime = TimeSpan.FromMilliseconds((this.TotalToTransfer - this.Transferred) / smoothedSpeed);

                    _transferHistory.RemoveAt(0);
                }

                _lastRefreshTime = currentTime;
            }
        }

        /// <summary>
        /// Resets the speed baseline: new start time, bytes counted so far, empty history, and the
        /// refresh clock set to now.
        /// </summary>
        private void InitializeTransferHistory()
        {
            // Refresh trasfer history
            this.StartedAt = DateTime.Now;
            _transferredAtStart = this.Transferred;
            _transferHistory.Clear();
            _lastRefreshTime = DateTime.Now;
        }

        /// <summary>
        /// Moves the item out of the enqueued state (StartedAt is set) and into the ok colours.
        /// </summary>
        internal void TransferStarted(object sender, TransmissionEventArgs e)
        {
            InitializeTransferHistory();

            this.ProgressBarForeColor = _okForeBrush;
            this.ProgressBarBackColor = _okBackBrush;
        }

        internal void TransferFinished(object sender, TransmissionEventArgs e)
        {
            // For each ancestor, it is node-finished when no child is unfinished. It is paused
            // when at least one child is paused and none is transferring.
            FileTransmissionViewModel item = Parent;
            if (item != null)
            {
                while (item != null)
                {
                    item.NodeFinished = item.Children.FirstOrDefault(t => !t.NodeFinished) == null;

                    // Example with three children, one paused, one finished and one transferring:
                    // two are not transferring, which is not all three, so the parent is set to
                    // not paused. That false assignment also restarts the parent's speed window.
                    item.Paused = item.Children.Count(t => t.Paused) > 0 && item.Children.Count(t => !t.Transferring) == item.Children.Count;

                    item = item.Parent;
                }
            }

            // Finished and StatusString are computed values, so they are raised here explicitly
            // for the final state.
            OnPropertyChanged("Finished");
            OnPropertyChanged("StatusString");

            (this.MasterViewModel as DownloadManagerViewModel).TransferFinished(this);

            if (OpenWhenFinished)
            {
                try
                {
                    ShellExtensions.OpenFile(Transfer.DestinationPath.FullPath);
                }
                catch (Win32Exception w)
                {
                    if (w.NativeErrorCode == 1223)
                    {
                        // the user cancelled the operation
                        return;
                    }

                    // Any other shell error is rethrown to whoever raised the finish event.
                    throw;
                }
            }
        }

        internal void TransferErrorOccured(object sender, TransmissionEventArgs e)
        {
            // The message is stored before Error is set, so the StatusString notification raised
            // by the Error setter already reads the new text.
            this.ErrorMessage = e.Error.Message;

            this.Error = true;

            (this.MasterViewModel as DownloadManagerViewModel).TransferErrored(this);
        }

        internal void TransferPaused(object sender, TransmissionEventArgs e)
        {
            this.Paused = true;

            // Pauses the models of children that are still transferring; children already paused,
            // finished, errored or canceled are left alone.
            if (Children != null && Children.Count > 0)
            {
                foreach (FileTransmissionViewModel child in Children.Where(t => t.Transferring))
                {
                    child.Transfer.Pause();
                }
            }

            FileTransmissionViewModel item = Parent;

            if (item != null)
            {
                while (item != null)
                {
                    // Each ancestor is paused only when some child is paused and none is still
                    // transferring.
                    item.Paused = item.Children.Count(t => t.Paused) > 0 && item.Children.Count(t => !t.Transferring) == item.Children.Count;
                    item = item.Parent;
                }
            }
        }

        internal void TransferResumed(object sender, TransmissionEventArgs e)
        {
            this.Paused = false;

            if (Children != null && Children.Count > 0)
            {
                // Calls Resume on every child model that is not currently transferring.
                foreach (FileTransmissionViewModel child in Children.Where(t => !t.Transferring))
                {
                    child.Transfer.Resume();
                }
            }
            FileTransmissionViewModel item = Parent;
            if (item != null)
            {
                while (item != null)
                {
                    // Every ancestor is unpaused without checking its other children, and each
                    // assignment restarts that ancestor's speed window.
                    item.Paused = false;
                    item = item.Parent;
                }
            }
        }

        internal void TransferCanceled(object sender, TransmissionEventArgs e)
        {
            // Only this item is marked canceled; neither children nor ancestors are changed here.
            this.Canceled = true;

            (this.MasterViewModel as DownloadManagerViewModel).TransferCanceled(this);
        }

        /// <summary>
        /// Recursive and depth-first: children are set before the item itself. Children must not be
        /// null; the constructor creates the collection.
        /// </summary>
        public void Select(bool selected)
        {
            foreach (FileTransmissionViewModel child in Children)
            {
                child.Select(selected);
            }
            IsSelected = selected;
        }

        #endregion Public Methods
    }

}
