/*
 * Keeps a tree of transfer rows in step with a FileTransmissionManager and drives the download
 * manager's summary text, progress and commands. Manager events flow in a fixed order: pending
 * placeholders are shown first, then replaced by full rows when transfers are added, or marked as
 * failed; conflicts are handed to a ConflictPresenter. Each row view model calls back into
 * TransferFinished, TransferErrored, TransferCanceled and DataTransferred, which adjust the shared
 * counters and refresh the status text and the time estimate. Every command works on FlattenList,
 * so selection anywhere in the tree counts. Lock padlock whenever TransfersList or the transfer
 * history is changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FTP.Data;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;
using FTP.Shared;
using FTP.Messages;
using FTP.Resources.Local;
using System.Collections;
using System.Collections.ObjectModel;

namespace FTP.ViewModel {
  public class DownloadManagerViewModel : ViewModelBase {
    #region Declarations
    /// <summary>
    /// Weight given to the most recent one-second speed sample when estimating time left; the rest
    /// goes to the average since the daemon started. For example, 0.8 with a recent 2 and an
    /// overall 1 gives 0.8*2 + 0.2*1 = 1.8.
    /// </summary>
    public static double EstimatedTimeSmoothRatio = 0.8;

    /// <summary>
    /// Id of the status bar message this view model owns, so that later publishes can edit or
    /// remove the same message.
    /// </summary>
    public Guid CurrentStatusMessageId { get; set; }
    private bool _isItemsAdded = false;
    /// <summary>
    /// Works as a pulse: setting true raises a change with true and then another with false, so
    /// bindings see a rising edge. Setting false does nothing, and the getter reads false between
    /// pulses.
    /// </summary>
    public bool IsItemsAdded {
      get { return _isItemsAdded; }
      set {
        if (value) {
          _isItemsAdded = value;
          OnPropertyChanged("IsItemsAdded");
          _isItemsAdded = false;
          OnPropertyChanged("IsItemsAdded");
        }
      }
    }

    private FileTransmissionViewModel _focusedElement;
    public FileTransmissionViewModel FocusedElement {
      get { return _focusedElement; }
      set {
        if (_focusedElement != value) {
          _focusedElement = value;
          OnPropertyChanged("FocusedElement");
        }
      }
    }

    private double _totalAllFiles;
    public double TotalAllFiles {
      get { return _totalAllFiles; }
      set {
        if (_totalAllFiles != value) {
          _totalAllFiles = value;
          OnPropertyChanged("TotalAllFiles");
        }
      }
    }

    private double _progressallFiles;
    public double ProgressAllFiles {
      get { return _progressallFiles; }
      set {
        if (_progressallFiles != value) {
          _progressallFiles = value;
          OnPropertyChanged("ProgressAllFiles");
          OnPropertyChanged("PercentAllFiles");
        }
      }
    }

    /// <summary>
    /// Source files counted in the current session, with no duplicates; cleared when the daemon
    /// stops.
    /// </summary>
    public List<FSFile> FileTransfers { get; set; }

    private int _nbCurrTransfers;
    /// <summary>
    /// A negative value is clamped to 0 after the inequality check, so a decrement at 0 still
    /// raises the change events but leaves 0. CurrentTransfers is raised too because its text
    /// depends on this count.
    /// </summary>
    public int NbCurrentTransfers {
      get { return _nbCurrTransfers; }
      set {
        if (_nbCurrTransfers != value) {
          _nbCurrTransfers = value;
          if (_nbCurrTransfers < 0) {
            _nbCurrTransfers = 0;
          }
          OnPropertyChanged("NbCurrentTransfers");
          OnPropertyChanged("CurrentTransfers");
        }
      }
    }

    private double _totalCurrentFiles;
    public double TotalCurrentFiles {
      get { return _totalCurrentFiles; }
      set {
        if (_totalCurrentFiles != value) {
          _totalCurrentFiles = value;
          OnPropertyChanged("TotalCurrentFiles");
        }
      }
    }

    private string _downloadFile;
    public string DownloadFile {
      get { return _downloadFile; }
      set {
        if (_downloadFile != value) {
          _downloadFile = value;
          OnPropertyChanged("DownloadFile");
        }
      }
    }

    private string _downloadInfo;
    public string DownloadInfo {
      get { return _downloadInfo; }
      set {
        if (_downloadInfo != value) {
          _downloadInfo = value;
          OnPropertyChanged("DownloadInfo");
        }
      }
    }

    private string _estimatedInfo;
    public string EstimatedInfo {
      get { return _estimatedInfo; }
      set {
        if (_estimatedInfo != value) {
          _estimatedInfo = value;
          OnPropertyChanged("EstimatedInfo");
        }
      }
    }

    /// <summary>
    /// Running total transferred in the current daemon session, raised by DataTransferred and
    /// reduced when a transfer errors or is canceled; reset in DaemonStopped.
    /// </summary>
    private long _totalAmountTransferred;

    private DateTime _transferStart;
    /// <summary>
    /// Time of the last speed sample. UpdateUI takes a new sample only when more than a second has
    /// passed since this.
    /// </summary>
    private DateTime _lastRefreshTime;
    /// <summary>
    /// Speed samples. UpdateUI drops the oldest after each estimate, so between refreshes it holds
    /// one entry, taken at _lastRefreshTime.
    /// </summary>
    private List<DataTransferEvent> _transferHistory;
    private FileTransmissionManager _fileTransmissionManager;
    /// <summary>
    /// Guards TransfersList and _transferHistory, which the manager's event handlers and UpdateUI
    /// change.
    /// </summary>
    private readonly Object padlock = new object();

    #endregion

    #region Properties

    /// <summary>
    /// Picks the plural, singular or empty wording from the count; 0 and the clamped values both
    /// use the no-download text.
    /// </summary>
    public string CurrentTransfers {
      get {
        if (NbCurrentTransfers > 1)
          return String.Format(Strings.downloadManager_downloadsCount, NbCurrentTransfers);
        else if (NbCurrentTransfers == 1)
          return String.Format(Strings.downloadManager_downloadCount, NbCurrentTransfers);
        else
          return String.Format(Strings.downloadManager_noDownload, NbCurrentTransfers);
      }
    }

    public string PercentAllFiles {
      get {
        // Shows the finished text once something has been transferred and the total equals it,
        // before any percentage is worked out.
        if (_totalAmountTransferred > 0 && TotalAllFiles == _totalAmountTransferred) {
          return Strings.downloadManager_downloadFinished;
        }
        // The percent is floored, so a progress of 42.7 shows as "42%". Empty text is shown while
        // there is no DownloadInfo or progress is still zero.
        int percent = (int)Math.Floor(ProgressAllFiles);
        if (percent < 0 || DownloadInfo == null || DownloadInfo.Length == 0 || ProgressAllFiles == 0) {
          return string.Empty;
        }
        return string.Format("{0}%", percent);
      }
    }

    private RelayCommand _redownloadCommand;
    /// <summary>
    /// Built once on first read; the can-execute check shares the selection filter used by the
    /// action.
    /// </summary>
    public ICommand ReDownload {
      get {
        if (_redownloadCommand == null) {
          _redownloadCommand = new RelayCommand(() => this.reDownloadSelectedTransfers(), () => this.canReDownloadSelectedTransfers());
        }
        return _redownloadCommand;
      }
    }

    // redownloads every selected transfer
    private void reDownloadSelectedTransfers() {
      // Rows still transferring are left out, so running transfers are not queued twice.
      List<FileTransmissionViewModel> selection = FlattenList().Where((t) => t.IsSelected && !t.Transferring).ToList();
      List<NewTransferData> transfers = new List<NewTransferData>();

      for (int i = 0; i < selection.Count(); i++) {
        var currP = selection.ElementAt(i);
        var p = currP.Transfer.DestinationPath.FullPath;
        var paths = p.Split(new[] { currP.Transfer.DestinationConnection.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
        // The destination folder is rebuilt from the second-to-last segment as the name and
        // everything before the last segment as the parent, with the leading separator the path
        // had. A path with a single segment targets the root.
        var separator = currP.Transfer.DestinationConnection.PathSeparator;
        // With separator "/" and "/a/b/file.txt", the segments are a, b, file.txt, giving name "b"
        // and parent "/a/b". With "/file.txt" the name is empty and the parent is "/".
        var name = paths.Length > 1 ? paths[paths.Length - 2] : string.Empty;
        var parent = paths.Length > 1 ? (p.StartsWith(separator) ? separator : string.Empty) + String.Join(separator, paths, 0, paths.Length - 1) : separator;
        FSFolder destination = new FSFolder(name, parent);
        transfers.Add(new NewTransferData(currP.Transfer.SourceConnection, currP.Transfer.SourcePath, currP.Transfer.DestinationConnection, destination));
      }
      // All rebuilt transfers go to the manager in one call, so they arrive as one pending batch.
      _fileTransmissionManager.AddTransfers(transfers);
    }

    // can only re-download if all selected transfers are not running
    private bool canReDownloadSelectedTransfers() {
      // The empty check lets the command disable without flattening the tree.
      if (TransfersList == null || TransfersList.Count == 0) {
        return false;
      }
      return (FlattenList().Where((t) => t.IsSelected && !t.Transferring)).Count() > 0;
    }

    private RelayCommand _openFolderCommand;
    public ICommand OpenFolder {
      get {
        if (_openFolderCommand == null) {
          _openFolderCommand = new RelayCommand(() => this.openFolderForSelectedTransfers(), () => this.canOpenFolderForSelectedTransfers());
        }
        return _openFolderCommand;
      }
    }

    // opens a window where the given transfer file is (only works for local files)
    public void openFolderForSelectedTransfers() {
      IEnumerable<FileTransmissionViewModel> list = FlattenList().Where((t) => t.IsSelected);
      List<String> addedPaths = new List<string>();

      foreach (var f in list) {
        String targetFolder = null;
        // A local source is preferred over a local destination; a transfer with neither side local
        // is skipped.
        if (f.Transfer.SourceConnection is LocalDriveConnector) {
          targetFolder = f.Transfer.SourcePath.FullPath;
        } else if (f.Transfer.DestinationConnection is LocalDriveConnector) {
          targetFolder = f.Transfer.DestinationPath.FullPath;
        }

        // The same folder is opened only once, even when several selected transfers share it.
        if (!String.IsNullOrEmpty(targetFolder) && !addedPaths.Contains(targetFolder)) {
          addedPaths.Add(targetFolder);
          ShellExtensions.ExplorePath(targetFolder, true);
        }
      }
    }

    // need at least an element and one must be selected
    public bool canOpenFolderForSelectedTransfers() {
      if (TransfersList == null || TransfersList.Count == 0) {
        return false;
      }
      return FlattenList().Exists(t => t.IsSelected);
    }

    private RelayCommand<FileTransmissionViewModel> _cancel;
    public RelayCommand<FileTransmissionViewModel> Cancel {
      get {
        if (_cancel == null) {
          _cancel = new RelayCommand<FileTransmissionViewModel>
           (e => this.cancelSelectedTransfer(e), e => this.canCancelSelectedTransfer(e));
        }
        return _cancel;
      }
    }

    // cancels every selected transfer or the focused one if one is selected
    public void cancelSelectedTransfer(FileTransmissionViewModel focusedItem) {
      // Unfinished rows that are selected or are the focused item are canceled; a focused item can
      // match no selected row and still be acted on alone.
      foreach (var t in FlattenList().Where(t => !t.NodeFinished && (t.IsSelected || t == focusedItem))) {
        t.Transfer.Cancel();
        // Rows are removed from their parent or the top level only when a focused item was passed.
        // Without one, the rows stay visible as canceled. Iterating the flattened copy lets rows
        // be removed inside this loop.
        if (focusedItem != null) {
          if (t.Parent != null) {
            t.Parent.Children.Remove(t);
          } else {
            TransfersList.Remove(t);
          }
        }
      }
    }

    // can only cancel if one transfer is selected or the focused one is set
    public bool canCancelSelectedTransfer(FileTransmissionViewModel focusedItem) {
      if (TransfersList == null || TransfersList.Count == 0) {
        return false;
      }
      return FlattenList().Exists(t => !t.NodeFinished && (t.IsSelected || t == focusedItem));
    }

    private RelayCommand<FileTransmissionViewModel> _cancelOrClear;
    public RelayCommand<FileTransmissionViewModel> CancelOrClear {
      get {
        if (_cancelOrClear == null) {
          _cancelOrClear = new RelayCommand<FileTransmissionViewModel>
           (e => this.cancelOrClearSelectedTransfer(e), e => this.canCancelOrClearSelectedTransfer(e));
        }
        return _cancelOrClear;
      }
    }

    public void cancelOrClearSelectedTransfer(FileTransmissionViewModel focusedItem) {
      if (focusedItem != null) {
        // Cancel is called whatever state the focused row is in, then the row is removed from
        // wherever it sits in the tree.
        focusedItem.Transfer.Cancel();
        if (focusedItem.Parent != null) {
          focusedItem.Parent.Children.Remove(focusedItem);
        } else {
          TransfersList.Remove(focusedItem);
        }
      }
    }

    // can only cancel or clear if the focused one is set
    public bool canCancelOrClearSelectedTransfer(FileTransmissionViewModel focusedItem) {
      return focusedItem != null;
    }

    private RelayCommand _clear;
    public ICommand Clear {
      get {
        if (_clear == null) {
          _clear = new RelayCommand
          (() => this.clearSelectedTransfer(), () => this.canClearSelectedTransfer());
        }
        return _clear;
      }
    }

    // removes every selected transfer, canceling the unfinished ones
    public void clearSelectedTransfer() {
      // The ToList snapshot lets rows be removed from the live collections inside the loop.
      foreach (var t in FlattenList().Where(t => t.IsSelected).ToList()) {
        if (!t.Finished) {
          t.Transfer.Cancel();
        }
        if (t.Parent != null) {
          t.Parent.Children.Remove(t);
        } else {
          TransfersList.Remove(t);
        }
      }
    }

    // need at least an element and one must be selected
    public bool canClearSelectedTransfer() {
      if (TransfersList == null || TransfersList.Count == 0) {
        return false;
      }
      return FlattenList().Exists(t => t.IsSelected);
    }

    private RelayCommand<FileTransmissionViewModel> _pause;
    public RelayCommand<FileTransmissionViewModel> Pause {
      get {
        if (_pause == null) {
          _pause = new RelayCommand<FileTransmissionViewModel>
            (e => this.pauseSelectedTransfer(e), e => this.canPauseSelectedTransfer(e));
        }
        return _pause;
      }
    }

    // pauses the focused transfer, or every selected one if none is focused
    // toggle between resume OR pause depending on the current situation of the selection
    public void pauseSelectedTransfer(FileTransmissionViewModel focusedItem) {
      List<FileTransmissionViewModel> transfers;
      // A focused item is acted on alone, whether it is running or not; the selection is used only
      // when nothing is focused.
      if (focusedItem != null) {
        transfers = new List<FileTransmissionViewModel>();
        transfers.Add(focusedItem);
      } else {
        transfers = FlattenList().Where(t => (t.IsSelected || t == focusedItem) && (t.Transferring || t.Paused)).ToList();
      }

      Action<FileTransmissionViewModel> action;
      // Resumes all when more than half are paused, else pauses all. With 3 rows and 2 paused, 2 >
      // 1.5 resumes; with 2 rows and 1 paused, 1 > 1 is false, so both are paused.
      if (transfers.Count(t => t.Paused) > transfers.Count / 2.0) {
        action = t => t.Transfer.Resume();
      } else {
        action = t => t.Transfer.Pause();
      }
      foreach (var t in transfers) {
        action.Invoke(t);
      }
    }

    // one transfer must be selected or the focused one set
    public bool canPauseSelectedTransfer(FileTransmissionViewModel focusedItem) {
      if (TransfersList == null || TransfersList.Count == 0) {
        return false;
      }
      return FlattenList().Exists(t => (t.IsSelected || t == focusedItem) && (t.Transferring || t.Paused));
    }

    private RelayCommand _cancelAll;
    public ICommand CancelAll {
      get {
        if (_cancelAll == null) {
          _cancelAll = new RelayCommand
          (() => this.cancelAllTransfers(), () => this.canCancelAllTransfers());
        }
        return _cancelAll;
      }
    }

    // cancels every transfer downloading
    public void cancelAllTransfers() {
      // Unfinished transfers are only canceled here; their rows stay in the list.
      foreach (var t in (FlattenList())) {
        if (!t.Finished) {
          t.Transfer.Cancel();
        }
      }
    }

    // list is not empty and at least one transfer has not finished
    public bool canCancelAllTransfers() {
      if (TransfersList == null || TransfersList.Count == 0) {
        return false;
      }
      return FlattenList().Exists(t => !t.Finished);
    }

    private RelayCommand _clearAllFinished;
    public ICommand ClearAllFinished {
      get {
        if (_clearAllFinished == null) {
          _clearAllFinished = new RelayCommand
          (() => this.clearAllFinishedTransfers(), () => this.canClearAllFinishedTransfers());
        }
        return _clearAllFinished;
      }
    }

    // removes all finished downloads
    public void clearAllFinishedTransfers() {
      // Rows finished at their own node or canceled are removed; a matching child inside a
      // matching parent is removed from the parent too, which leaves the parent unaffected.
      foreach (var t in (FlattenList().Where((t) => t.NodeFinished || t.Canceled).ToList())) {
        if (t.Parent != null) {
          t.Parent.Children.Remove(t);
        } else {
          TransfersList.Remove(t);
        }
      }
    }

    // list is not empty and at least one transfer is finished
    public bool canClearAllFinishedTransfers() {
      if (TransfersList == null || TransfersList.Count == 0) {
        return false;
      }
      return FlattenList().Exists(t => t.NodeFinished || t.Canceled);
    }


    public ObservableCollection<FileTransmissionViewModel> TransfersList { get; set; }
    #endregion

    /// <summary>
    /// Collections are created before the manager's events are subscribed, so handlers never see
    /// them null.
    /// </summary>
    public DownloadManagerViewModel(FileTransmissionManager transmissionManager, ViewModelBase masterViewModel) {
      TransfersList = new ObservableCollection<FileTransmissionViewModel>();
      _fileTransmissionManager = transmissionManager;
      MasterViewModel = masterViewModel;
      _transferHistory = new List<DataTransferEvent>();
      FileTransfers = new List<FSFile>();
      transmissionManager.TransfersPending += TransfersPending;
      transmissionManager.TransfersPendingFailed += TransfersPendingFailed;
      transmissionManager.TransfersAdded += TransfersAdded;
      transmissionManager.TransfersConflicted += TransfersConflicted;
      transmissionManager.DaemonStarted += DaemonStarted;
      transmissionManager.DaemonStopped += DaemonStopped;
    }

    /// <summary>
    /// Start time of the session, used for the average speed and the overall rate in the estimate.
    /// </summary>
    private void DaemonStarted(object sender, TransmissionManagerEventArgs e) {
      _transferStart = e.WhenOccured;
    }

    /// <summary>
    /// Writes a summary of elapsed time and average speed, then resets every per-session counter
    /// and the sample history so the next session starts from zero.
    /// </summary>
    private void DaemonStopped(object sender, TransmissionManagerEventArgs e) {
      TimeSpan timespan = e.WhenOccured.Subtract(_transferStart);

      this.DownloadFile = String.Format(Strings.downloadManager_transferCompleted, Tools.FormatTimeSpan(timespan));
      this.DownloadInfo = String.Format(
        Strings.downloadManager_avgSpeed,
        Tools.FormatTransferSpeed(_totalAmountTransferred / timespan.TotalSeconds)
      );
      this.EstimatedInfo = string.Empty;
      // The refresh time is reset so the first sample of the next session is measured from now.
      this.ProgressAllFiles = 0;
      this.TotalAllFiles = 0;
      this.ProgressAllFiles = 0;
      this.TotalCurrentFiles = 0;
      _totalAmountTransferred = 0;
      NbCurrentTransfers = 0;
      _lastRefreshTime = DateTime.Now;
      _transferHistory.Clear();
      FileTransfers.Clear();
    }

    /// <summary>
    /// Replaces any earlier status message with an adding-transfers message and records its id for
    /// later edits.
    /// </summary>
    private void TransfersPending(object sender, TransmissionManagerEventArgs e) {
      MessageAggregator.Default.Publish(StatusTextMessage.RemoveMessage(this, MasterViewModel, CurrentStatusMessageId));
      var statusMessage = new StatusTextMessage(this, MasterViewModel, TextMessagePriority.Low, Strings.statusMessage_addingTransfers, TextMessageActionType.Add);
      CurrentStatusMessageId = statusMessage.Id;
      MessageAggregator.Default.Publish(statusMessage);
      // Old rows are deselected first so that only the new placeholders end up selected.
      DeselectAllTransfers(TransfersList);
      lock (padlock) {
        foreach (FileTransmission transfer in e.Transmissions) {
          FileTransmissionViewModel transferViewModel = new FileTransmissionViewModel(transfer, this);
          transferViewModel.IsPending = true;
          transferViewModel.IsSelected = true;
          // Pulsed once per placeholder so a view watching it can react to each addition.
          IsItemsAdded = true;
          TransfersList.Add(transferViewModel);
        }
      }
      OnPropertyChanged("TransfersList");
    }

    /// <summary>
    /// Clears the status message and marks the matching placeholders as errored instead of removing
    /// them.
    /// </summary>
    private void TransfersPendingFailed(object sender, TransmissionManagerEventArgs e) {
      MessageAggregator.Default.Publish(StatusTextMessage.RemoveMessage(this, MasterViewModel, CurrentStatusMessageId));
      DeselectAllTransfers(TransfersList);
      lock (padlock) {
        foreach (FileTransmission transfer in e.Transmissions) {
          // we recover the model
          FileTransmissionViewModel tvm = TransfersList.FirstOrDefault(t => t.IsPending && t.Transfer.SourcePath.FullPath == transfer.SourcePath.FullPath);
          if (tvm != null) {
            tvm.IsPending = false;
            tvm.ErrorMessage = e.Error;
            tvm.Error = true;
          }
        }
      }
      OnPropertyChanged("TransfersList");
    }

    /// <summary>
    /// Walks the tree depth first and clears IsSelected on every row and descendant.
    /// </summary>
    private void DeselectAllTransfers(Collection<FileTransmissionViewModel> transfers) {
      foreach (var t in transfers) {
        t.IsSelected = false;
        DeselectAllTransfers(t.Children);
      }
    }

    private void TransfersAdded(object sender, TransmissionManagerEventArgs e) {
      lock (padlock) {
        // Bandwidth limits are copied from the settings on every batch, before the null checks.
        FTP.Data.TransmissionManager.GlobalTransmissionManager.Instance.DownloadBandwidthLimit = FTP.Properties.Settings.Default.DownloadBandwidthLimit;
        FTP.Data.TransmissionManager.GlobalTransmissionManager.Instance.UploadBandwidthLimit = FTP.Properties.Settings.Default.UploadBandwidthLimit;

        if (e == null || e.Transmissions == null || TransfersList == null) {
          return;
        }

        foreach (FileTransmission transfer in e.Transmissions) {
          if (transfer != null) {
            // we recover the model
            FileTransmissionViewModel vm = this.TransfersList.FirstOrDefault(tvm => tvm.IsPending && tvm.Transfer != null && tvm.Transfer.SourcePath == transfer.SourcePath);
            int index = -1;
            if (vm != null) {
              index = this.TransfersList.IndexOf(vm);
              this.TransfersList.Remove(vm);
            }
            AddTransferToList(transfer, this.TransfersList, null, index, vm != null && vm.IsSelected);
          }
        }
      }
      OnPropertyChanged("TransfersList");
    }

    // adds the trasfer to the list and also adds its children
    private long AddTransferToList(FileTransmission transfer, ObservableCollection<FileTransmissionViewModel> list, FileTransmissionViewModel parent = null, int insertAt = -1, bool isSelected = false) {
      // Only file transfers count toward NbCurrentTransfers and FileTransfers; folders add only
      // their size and children.
      if (transfer.SourcePath is FSFile) {
        NbCurrentTransfers++;
        if (!FileTransfers.Contains(transfer.SourcePath))
          FileTransfers.Add(transfer.SourcePath as FSFile);
      }
      // TotalAllFiles grows by the SourcePath size of every node, folders included.
      TotalAllFiles += transfer.SourcePath.Size;
      FileTransmissionViewModel transferViewModel = new FileTransmissionViewModel(transfer, this);
      transferViewModel.Parent = parent;
      transferViewModel.IsSelected = isSelected;
      // Wires the model's events to the row so it can update itself and call back into this view
      // model.
      transfer.TransferStarted += transferViewModel.TransferStarted;
      transfer.TransferFinished += transferViewModel.TransferFinished;
      transfer.DataTransferred += transferViewModel.DataTransferred;
      transfer.TransferErrorOccured += transferViewModel.TransferErrorOccured;
      transfer.TransferCanceled += transferViewModel.TransferCanceled;
      transfer.TransferPaused += transferViewModel.TransferPaused;
      transfer.TransferResumed += transferViewModel.TransferResumed;
      long additionalSize = 0;
      // Children are built recursively into the row's own collection, always appended and
      // unselected. Their totals are summed and added to this row's TotalToTransfer.
      foreach (FileTransmission child in transfer.Children) {
        additionalSize += this.AddTransferToList(child, transferViewModel.Children, transferViewModel);
      }
      transferViewModel.TotalToTransfer += additionalSize;
      this.UpdateDownloadFileStatus(transferViewModel);
      // An index is given only when replacing a top-level placeholder, keeping its position.
      if (insertAt != -1) {
        list.Insert(insertAt, transferViewModel);
      } else {
        list.Add(transferViewModel);
      }
      // Returned so the caller's parent row can add this subtree's total to its own.
      return transferViewModel.TotalToTransfer;
    }

    /// <summary>
    /// Unsubscribes the canceled, data and error handlers and takes this transfer's share out of
    /// the session totals. Each subtraction is guarded so the totals do not go below zero. The row
    /// stays in TransfersList.
    /// </summary>
    private void RemoveFromListAndProgress(FileTransmissionViewModel transfer) {
      // this wont cancel anything, just getting in touch with GC to avoid recall
      if (transfer != null) {
        transfer.Transfer.TransferCanceled -= transfer.TransferCanceled;
        transfer.Transfer.DataTransferred -= transfer.DataTransferred;
        transfer.Transfer.TransferErrorOccured -= transfer.TransferErrorOccured;
        lock (padlock) {
          if (transfer.Transferred > 0 && this._totalAmountTransferred >= transfer.Transferred) {
            this._totalAmountTransferred -= transfer.Transfer.Transferred;
          }
          if (this.TotalAllFiles >= transfer.Transfer.TotalToTransfer) {
            this.TotalAllFiles -= transfer.Transfer.TotalToTransfer;
          }
          if (transfer.Transfer.SourcePath is FSFile && this.NbCurrentTransfers > 0) {
            this.NbCurrentTransfers--;
          }
        }
        this.UpdateDownloadFileStatus(transfer);
      }
    }

    /// <summary>
    /// One transfer shows the destination name, several show the count, and none clears the text.
    /// The result is always pushed into the owned status message.
    /// </summary>
    private void UpdateDownloadFileStatus(FileTransmissionViewModel transfer) {
      if (this.NbCurrentTransfers == 1 && transfer != null) {
        this.DownloadFile = String.Format(Strings.statusMessage_transferringFile, transfer.Transfer.DestinationPath.Name);
      } else if (this.NbCurrentTransfers > 1) {
        this.DownloadFile = String.Format(Strings.statusMessage_transferringFiles, this.NbCurrentTransfers);
      } else {
        this.DownloadFile = String.Empty;
      }
      MessageAggregator.Default.Publish(StatusTextMessage.EditMessage(this, MasterViewModel, CurrentStatusMessageId, DownloadFile));
    }

    /// <summary>
    /// Only file transfers decrement the count; the setter keeps it at zero or above.
    /// </summary>
    internal void TransferFinished(FileTransmissionViewModel transfer) {
      if (transfer.Transfer.SourcePath is FSFile) {
        this.NbCurrentTransfers--;
      }
      this.UpdateDownloadFileStatus(transfer);
    }

    /// <summary>
    /// The file is dropped from FileTransfers before its progress is undone.
    /// </summary>
    internal void TransferErrored(FileTransmissionViewModel transfer) {
      if (transfer.Transfer.SourcePath is FSFile && FileTransfers.Contains(transfer.Transfer.SourcePath)) {
        FileTransfers.Remove(transfer.Transfer.SourcePath as FSFile);
      }
      this.RemoveFromListAndProgress(transfer);
    }

    internal void TransferCanceled(FileTransmissionViewModel transfer) {
      if (transfer.Transfer.SourcePath is FSFile && FileTransfers.Contains(transfer.Transfer.SourcePath)) {
        FileTransfers.Remove(transfer.Transfer.SourcePath as FSFile);
      }
      this.RemoveFromListAndProgress(transfer);
    }

    // when a transfer is conflicted, we queue it in the ConflictPresenter
    // to Create one and trying to resolve it
    private void TransfersConflicted(object sender, TransmissionManagerEventArgs e) {
      // A null or empty batch returns without taking the lock.
      if (e.Transmissions == null || e.Transmissions.Count == 0) {
        return;
      }
      lock (padlock) {
        // Each choice from the conflict UI, with its apply-for-all flag, goes back to the manager
        // to resolve.
        new ConflictPresenter().GenerateConflictUI(e.Transmissions, (transfer, action, applyForAll) => {
          _fileTransmissionManager.ResolveTransferConflict(transfer, action, applyForAll);
        });
      }
    }

    /// <summary>
    /// Adds the amount reported by a row and refreshes the summary.
    /// </summary>
    internal void DataTransferred(int transferred, FileTransmissionViewModel targetTransfer) {
      this._totalAmountTransferred += transferred;
      this.UpdateUI(targetTransfer);
    }

    /// <summary>
    /// Recomputes the speed estimate at most once a second; the summary text and percentage are
    /// refreshed on every call.
    /// </summary>
    internal void UpdateUI(FileTransmissionViewModel targetTransfer) {
      DateTime dateNow = DateTime.Now;
      double lastIntervalMs = dateNow.Subtract(this._lastRefreshTime).TotalMilliseconds;
      double ETASpeedBps = 0;
      TimeSpan ETATimeSpan = TimeSpan.MinValue;
      if (lastIntervalMs > 1000) {
        lock (padlock) {
          this._transferHistory.Add(new DataTransferEvent { Time = dateNow, Bytes = this._totalAmountTransferred });
        }
        // The first sample of a session has nothing to compare with, so it waits for a second one
        // before estimating.
        if (this._transferHistory.Count > 1) {
          try {
            lock (padlock) {
              // The second-to-last sample was taken at _lastRefreshTime, so its difference over
              // lastIntervalMs gives amount per millisecond.
              double lastIntervalBps = (this._transferHistory.Last().Bytes - this._transferHistory[this._transferHistory.Count - 2].Bytes) / lastIntervalMs;
              double totalIntervalBps = this._totalAmountTransferred / dateNow.Subtract(this._transferStart).TotalMilliseconds;
              // For example, 2000 over 1000 ms is 2 per ms; with an overall 1 per ms and a ratio
              // of 0.8 this gives 1.8 per ms, shown as 1800 per second.
              ETASpeedBps = (EstimatedTimeSmoothRatio * lastIntervalBps) + ((1 - EstimatedTimeSmoothRatio) * totalIntervalBps);
              // Remaining over speed per millisecond gives milliseconds: 9000 left at 1.8 per ms
              // is 5000 ms.
              ETATimeSpan = TimeSpan.FromMilliseconds((this.TotalAllFiles - this._totalAmountTransferred) / ETASpeedBps);
              this.EstimatedInfo = String.Format(
                Strings.downloadManager_downloadStatusEstimate,
                Tools.FormatTransferSpeed(ETASpeedBps * 1000),
                ETATimeSpan == TimeSpan.MinValue ? "(?)" : Tools.FormatTimeSpan(ETATimeSpan)
              );
              // Keeps only the newest sample for the next comparison. Any failure in this block is
              // swallowed, leaving EstimatedInfo with its previous text.
              this._transferHistory.RemoveAt(0);
            }
          } catch {
            // the remove operation might have triggered an exception
          }
        }
        // Set only when a sample was taken, so the next interval is measured from that sample.
        this._lastRefreshTime = dateNow;
      }
      this.UpdateDownloadFileStatus(targetTransfer);
      this.DownloadInfo = String.Format(Strings.downloadManager_downloadStatus, Tools.FormatFileSize(this._totalAmountTransferred), Tools.FormatFileSize((long)this.TotalAllFiles));
      // Percentage of all queued size; for example, 500 of 2000 gives 25.
      this.ProgressAllFiles = (this._totalAmountTransferred / this.TotalAllFiles) * 100;
    }

    /// <summary>
    /// Returns a new list, so callers can add to or remove from the tree while iterating the
    /// result.
    /// </summary>
    public List<FileTransmissionViewModel> FlattenList() {
      List<FileTransmissionViewModel> result = new List<FileTransmissionViewModel>();
      AddRangeToList(this.TransfersList, result);
      return result;
    }

    /// <summary>
    /// Each sibling group is added in order before descending into each member's children.
    /// </summary>
    private void AddRangeToList(IEnumerable<FileTransmissionViewModel> range, List<FileTransmissionViewModel> list) {
      list.AddRange(range);
      foreach (var item in range) {
        if (item.Children != null && item.Children.Count > 0) {
          this.AddRangeToList(item.Children, list);
        }
      }
    }

    /// <summary>
    /// Searches only the given sequence, not nested children, and returns the first row whose
    /// Transfer is == to the given one, or null.
    /// </summary>
    private FileTransmissionViewModel Retrieve(FileTransmission transfer, IEnumerable<FileTransmissionViewModel> list) {
      return list.FirstOrDefault(t => t.Transfer == transfer);
    }

  }
}
