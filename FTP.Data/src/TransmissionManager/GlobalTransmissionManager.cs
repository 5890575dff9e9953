/*
 * Process-wide coordinator for file transfers: it records which streams and element pairs are
 * active, moves data block by block under optional upload and download limits in units of 1024
 * bytes, and keeps an aggregate byte count across all queued files. Callers register a pair with
 * BeginTransfer, call TransferData repeatedly, then remove it with EndTransfer. AddTransfer grows
 * the total and CancelTransfer shrinks it, while TransferData advances progress. When progress
 * meets the total, both reset to zero and AllTransfersEnded fires. _sync guards the two lists and
 * the throttling counters, and _syncProgress guards the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FTP.Data.TransmissionManager
{
    public class GlobalTransmissionManager
    {
        private static GlobalTransmissionManager _instance;
        private static readonly object _instanceSync = new object();

        /// <summary>
        /// Start of the current throttling window, shared by both directions; it stays null until
        /// the first throttled block, which only stamps it.
        /// </summary>
        private DateTime? _lastMeasureUpdate;
        /// <summary>
        /// Bytes expected across everything passed to AddTransfer, against bytes counted so far;
        /// both are reset to zero together once they are equal.
        /// </summary>
        private long _totalAllFiles;
        private long _progressAllFiles;
        /// <summary>
        /// Bytes moved in each direction during the current throttling window; each counter resets
        /// when its direction closes a window.
        /// </summary>
        private int _downloadedSinceLastMeasure;
        private int _uploadedSinceLastMeasure;
        /// <summary>
        /// Created on first access. The check is made under a lock.
        /// </summary>
        public static GlobalTransmissionManager Instance
        {
            get
            {
                lock (_instanceSync)
                {
                    if (_instance == null)
                    {
                        _instance = new GlobalTransmissionManager();
                    }
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Holds one wait entry per input/output pair between BeginTransfer and EndTransfer;
        /// throttling adds delay to these entries and TransferData serves it.
        /// </summary>
        public List<TransmissionWaitInfo> WaitInfos { get; set; }
        public List<Tuple<FSElement, FSElement>> TransferringElements { get; set; }
        
        public int DownloadBandwidthLimit { get; set; }
        public int UploadBandwidthLimit { get; set; }

        public event GlobalTransmissionEventHandler AnyTransferStarted;
        public event GlobalTransmissionEventHandler AllTransfersEnded;
        private readonly object _sync = new object();
        private readonly object _syncProgress = new object();
        /// <summary>
        /// Protected, so outside code obtains the object through Instance.
        /// </summary>
        protected GlobalTransmissionManager()
        {
            WaitInfos = new List<TransmissionWaitInfo>();
            TransferringElements = new List<Tuple<FSElement, FSElement>>();
            DownloadBandwidthLimit = 0;
            UploadBandwidthLimit = 0;
            _totalAllFiles = 0;
            _progressAllFiles = 0;
        }

        public void BeginTransfer(Transfer input, Transfer output, FSElement sourceElement, FSElement destinationElement)
        {
            lock (_sync)
            {
                // Duplicates are not checked; EndTransfer removes every matching entry at once.
                WaitInfos.Add(new TransmissionWaitInfo(input, output));
                TransferringElements.Add(new Tuple<FSElement, FSElement>(sourceElement, destinationElement));
            }
        }
        public void EndTransfer(Transfer input, Transfer output, FSElement sourceElement, FSElement destinationElement)
        {
            lock (_sync)
            {
                WaitInfos.RemoveAll(w => w.Input == input && w.Output == output);
                TransferringElements.RemoveAll(t => t.Item1 == sourceElement && t.Item2 == destinationElement);
            }
        }
        public int TransferData(Transfer input, Transfer output, int transferBlockSize, FileTransmission fileTransmission)
        {
            var transferred = 0;
            TransmissionWaitInfo transmissionWaitInfo = null;
            lock (_sync)
            {
                // First throws InvalidOperationException when no entry matches, so BeginTransfer
                // must already have run for this input/output pair.
                transmissionWaitInfo = WaitInfos.First(w => w.Input == input && w.Output == output);
            }

            // Reading from the local drive counts as an upload; anything else is treated as a
            // download.
            bool isUpload = input is LocalDriveTransfer;

            // A set limit replaces the caller's block size with limit * 1024 bytes, e.g. a limit
            // of 64 gives 65536-byte reads.
            if (!isUpload && DownloadBandwidthLimit > 0)
            {
                transferBlockSize = DownloadBandwidthLimit * 1024;
            }
            else if (isUpload && UploadBandwidthLimit > 0)
            {
                transferBlockSize = UploadBandwidthLimit * 1024;
            }

            lock (_sync)
            {
                // Delay built up by throttling is served once before the next read and then
                // cleared. The sleep and the read/write both run inside _sync, so every other
                // transfer waits as well and only one block moves at a time across all transfers.
                if (transmissionWaitInfo != null && transmissionWaitInfo.MillisecondsToWait > 0)
                {
                    System.Threading.Thread.Sleep(transmissionWaitInfo.MillisecondsToWait);
                    transmissionWaitInfo.MillisecondsToWait = 0;
                }

                var data = input.Read(transferBlockSize, out transferred);
                output.Write(data, transferred);
                // Runs under _sync, which is the lock that guards the per-direction counters and
                // the shared timestamp.
                WaitForBandwidthThrottling(transferred, isUpload);
            }

            var allTransferred = false;
            lock (_syncProgress)
            {
                // Bytes read for a canceled transmission are not added to aggregate progress.
                if (!fileTransmission.Canceled)
                {
                    _progressAllFiles += transferred;
                }

                // When progress reaches the total, e.g. 3000 of 3000 bytes, both reset to zero, so
                // the next AddTransfer starts a new batch and raises AnyTransferStarted; the end
                // event is raised after the lock is released.
                if (_progressAllFiles == _totalAllFiles)
                {
                    _progressAllFiles = _totalAllFiles = 0;
                    allTransferred = true;
                }
            }
            
            if (allTransferred && AllTransfersEnded != null)
            {
                AllTransfersEnded(this, null);
            }

            return transferred;
        }
        public bool IsTransferringItem(FSElement element)
        {
            lock (_sync)
            {
                // A file matches when either end of a registered pair equals the element.
                if (element is FSFile)
                {
                    return TransferringElements.Exists(t => (t.Item1.Equals(element) || t.Item2.Equals(element)));
                }
                else
                {
                    // Folders match by whole path segments of the full path. Any transfer whose source or
                    // destination path contains the folder's path counts.
                    foreach (var transferElement in TransferringElements)
                    {
                        if (PathContainsFolder(transferElement.Item1.FullPath, element.FullPath) || PathContainsFolder(transferElement.Item2.FullPath, element.FullPath))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
        private static bool PathContainsFolder(string path, string folder)
        {
            // Scans every occurrence of folder in path using ordinal comparison. An occurrence
            // counts only if it ends at the end of path, sits just before a '/' or '\\', or folder
            // itself ends in a separator. E.g. "/a/b" inside "/a/bc/f.txt" fails because 'c'
            // follows, while "/a/bc" matches because '/' follows.
            var index = path.IndexOf(folder, StringComparison.Ordinal);
            while (index >= 0)
            {
                var end = index + folder.Length;
                if (end == path.Length || path[end] == '/' || path[end] == '\\' || folder.EndsWith("/") || folder.EndsWith("\\"))
                {
                    return true;
                }
                // Restarting one character past the previous hit also finds overlapping
                // occurrences.
                index = path.IndexOf(folder, index + 1, StringComparison.Ordinal);
            }
            return false;
        }
        public bool IsTransferring()
        {
            return TransferringElements.Count > 0;
        }
        private void WaitForBandwidthThrottling(int transferred, bool isUpload)
        {
            // Throttling only runs for a direction whose limit is above zero; the first such block
            // only starts the window.
            if (isUpload && UploadBandwidthLimit > 0 || !isUpload && DownloadBandwidthLimit > 0)
            {
                if (_lastMeasureUpdate.HasValue)
                {
                    DateTime last = _lastMeasureUpdate.Value;
                    if (isUpload)
                    {
                        _uploadedSinceLastMeasure += transferred;
                    }
                    else
                    {
                        _downloadedSinceLastMeasure += transferred;
                    }
                    int bytesSinceLastMeasure = isUpload ? _uploadedSinceLastMeasure : _downloadedSinceLastMeasure;
                    // Bytes allowed per 100 ms window, computed as the limit times 1024 divided by
                    // 10, e.g. a limit of 100 gives 10240.
                    int expectedBytesPerMillisecond = (isUpload ? UploadBandwidthLimit : DownloadBandwidthLimit) * 1024 / 10;
                    // Delay is only computed once more than 100 ms have passed; until then bytes
                    // keep accumulating.
                    if (DateTime.Now.Subtract(last).TotalMilliseconds > 100)
                    {
                        if (bytesSinceLastMeasure > expectedBytesPerMillisecond)
                        {
                            // The arithmetic is integer, e.g. 40960 bytes against 10240 with two
                            // wait entries gives (30720 / 10240) * 100 / 2 = 150 ms, and an excess
                            // below one window's allowance yields 0. Count is at least one because
                            // TransferData found an entry, and it includes entries of both
                            // directions.
                            var msToWait = (bytesSinceLastMeasure - expectedBytesPerMillisecond) / expectedBytesPerMillisecond * 100 / WaitInfos.Count;
                            foreach (var transmissionWaitInfo in WaitInfos)
                            {
                                // Uploads delay entries that read from the local drive, and
                                // downloads delay entries that write to it.
                                if (isUpload && transmissionWaitInfo.Input is LocalDriveTransfer)
                                {
                                    transmissionWaitInfo.MillisecondsToWait += msToWait;
                                }
                                else if (!isUpload && transmissionWaitInfo.Output is LocalDriveTransfer)
                                {
                                    transmissionWaitInfo.MillisecondsToWait += msToWait;
                                }
                            }
                        }
                        // Only the measured direction's counter resets, but the timestamp is
                        // shared, so the other direction's window restarts as well.
                        if (isUpload)
                        {
                            _uploadedSinceLastMeasure = 0;
                        }
                        else
                        {
                            _downloadedSinceLastMeasure = 0;
                        }
                        _lastMeasureUpdate = DateTime.Now;
                    }
                }
                else
                {
                    _lastMeasureUpdate = DateTime.Now;
                }
            }
        }

        public void AddTransfer(FileTransmission transfer)
        {
            // Only elements whose source size is positive add to the total; children are visited
            // regardless of this element's size.
            if (transfer.SourcePath.Size > 0)
            {
                bool startingNewTransfer = false;
                lock (_syncProgress)
                {
                    // The total is checked and increased in separate lock scopes;
                    // AnyTransferStarted fires when the total was zero and is raised outside the
                    // lock.
                    if (_totalAllFiles == 0)
                    {
                        startingNewTransfer = true;
                    }
                }
                if (startingNewTransfer && AnyTransferStarted != null)
                {
                    AnyTransferStarted(this, null);
                }

                lock (_syncProgress)
                {
                    _totalAllFiles += transfer.TotalToTransfer;
                }
            }
            if (transfer.Children.Count > 0)
            {
                foreach (var child in transfer.Children)
                {
                    AddTransfer(child);
                }
            }
        }

        public void CancelTransfer(FileTransmission transfer)
        {
            // Removes both the bytes already counted and the full expected size, clamping each at
            // zero. E.g. with a total of 5000 and progress of 1200, canceling a 2000-byte
            // transmission that had moved 1200 leaves 0 of 3000. If the two then match, both reset
            // and AllTransfersEnded fires.
            if (transfer.TotalToTransfer > 0)
            {
                bool allTransferred = false;
                lock (_syncProgress)
                {
                    if (transfer.Transferred > 0)
                    {
                        _progressAllFiles -= transfer.Transferred;
                    }
                    _totalAllFiles -= transfer.TotalToTransfer;
                    if (_progressAllFiles < 0)
                    {
                        _progressAllFiles = 0;
                    }
                    if (_totalAllFiles < 0)
                    {
                        _totalAllFiles = 0;
                    }
                    if (_progressAllFiles == _totalAllFiles)
                    {
                        _progressAllFiles = _totalAllFiles = 0;
                        allTransferred = true;
                    }
                }
                if (allTransferred && AllTransfersEnded != null)
                {
                    AllTransfersEnded(this, null);
                }
            }
        }

        /// <summary>
        /// Each getter reads under _syncProgress, but calling both is not atomic, so the pair may
        /// straddle an update.
        /// </summary>
        public long GetTotalAllFiles()
        {
            lock (_syncProgress)
            {
                return _totalAllFiles;
            }
        }

        public long GetProgressAllFiles()
        {
            lock (_syncProgress)
            {
                return _progressAllFiles;
            }
        }
    }
}
