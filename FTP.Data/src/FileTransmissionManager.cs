/*
 * Queues copy requests, builds them into trees of FileTransmission objects and runs those trees on
 * a background daemon thread, with at most four copies at a time. AddTransfers hands the requests
 * to a FileTransmissionAdder on a BackgroundWorker. The result comes back in AddTransfersToList,
 * which registers the trees and starts the daemon. The daemon loop in ManageTransfers starts
 * pending transmissions, prunes ended ones and stops itself once nothing is left. It wakes every
 * 500 ms, or ends when StopDaemon signals the wait handle. The transfer list, the running count
 * and the tree walks are guarded by padlock, which worker completion handlers, cancels and
 * conflict resolution also take.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using FTP.Data.TransmissionManager;

namespace FTP.Data {
	public class FileTransmissionManager {
		public event TransmissionManagerEventHandler DaemonStarted;

		public event TransmissionManagerEventHandler DaemonStopped;

		public event TransmissionManagerEventHandler TransfersPending;

		public event TransmissionManagerEventHandler TransfersPendingFailed;

		public event TransmissionManagerEventHandler TransfersAdded;

		public event TransmissionManagerEventHandler TransfersConflicted;

		public event TransmissionEventHandler TransferComplete;

		public event TransmissionEventHandler TransfersComplete;

		public event TransmissionEventHandler TransferCanceledFinished;

		/// <summary>
		/// Auto-reset event that ends the daemon loop when set; StartDaemon resets it before each
		/// new thread.
		/// </summary>
		private EventWaitHandle _waitHandle;
		private int maxConcurrentTransfers = 4;
		private readonly object padlock = new object();
		private Thread mainThread;
		private bool _daemonStarted;

		/// <summary>
		/// Number of running BackgroundWorkers; raised in StartTransfers and lowered in
		/// TransferThreadTerminated, both under padlock.
		/// </summary>
		private int _currentTransfers;
		private List<FileTransmission> _transfers;
		private int _totalTransfered;

		public FileTransmissionManager() {
			_transfers = new List<FileTransmission>();
			this._currentTransfers = 0;
			this._waitHandle = new AutoResetEvent(false);
		}

		/// <summary>
		/// TransfersPending listeners get preview transmissions made straight from the requests,
		/// with no parent and kept in no list; the real trees are built on the worker thread.
		/// </summary>
		public void AddTransfers(List<NewTransferData> transfers) {
			lock (this.padlock) {
				if (TransfersPending != null) {
					List<FileTransmission> fakeTransmissions = new List<FileTransmission>();
					transfers.ForEach(t => fakeTransmissions.Add(new FileTransmission(t.SourceConnection, t.SourceElement, t.DestinationConnection, t.DestinationElement, null)));
					TransfersPending.Invoke(this, new TransmissionManagerEventArgs(fakeTransmissions));
				}

				FileTransmissionAdder adder = new FileTransmissionAdder();
				BackgroundWorker transfersCreator = new BackgroundWorker();
				transfersCreator.DoWork += adder.CreateTransfersTree;
				transfersCreator.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AddTransfersToList);
				transfersCreator.RunWorkerAsync(transfers);
			}
		}

		/// <summary>
		/// Runs when the tree-building worker completes. A failure info result is reported through
		/// TransfersPendingFailed. A list of trees is registered here and with the global manager,
		/// and then TransfersAdded, the daemon start and TransfersConflicted follow in that order.
		/// TransfersConflicted is raised even when no conflict was found, with an empty list.
		/// </summary>
		private void AddTransfersToList(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Result != null) {
				List<FileTransmission> conflictsList = new List<FileTransmission>();
				if (e.Result is FileTransmissionAdderFailureInfo) {
					if (TransfersPendingFailed != null) {
						List<NewTransferData> list = (e.Result as FileTransmissionAdderFailureInfo).TransferList;
						List<FileTransmission> fakeTransmissions = new List<FileTransmission>();
						list.ForEach(t => fakeTransmissions.Add(new FileTransmission(t.SourceConnection, t.SourceElement, t.DestinationConnection, t.DestinationElement, null)));

						TransfersPendingFailed.Invoke(this, new TransmissionManagerEventArgs(fakeTransmissions, (e.Result as FileTransmissionAdderFailureInfo).ErrorMessage));
					}
				} else {
					List<FileTransmission> transfers = e.Result as List<FileTransmission>;
					FillConflictsList(transfers, conflictsList);
					foreach (FileTransmission transmission in transfers) {
						transmission.Manager = this;

						lock (this.padlock) {
							this._transfers.Add(transmission);
						}
						TransmissionManager.GlobalTransmissionManager.Instance.AddTransfer(transmission);
					}

					if (TransfersAdded != null) {
						TransfersAdded.Invoke(this, new TransmissionManagerEventArgs(transfers));
					}

					if (!this._daemonStarted && transfers.Count > 0) {
						StartDaemon();
					}

					if (TransfersConflicted != null) {
						TransfersConflicted.Invoke(this, new TransmissionManagerEventArgs(conflictsList));
					}
				}
			}
		}

		/// <summary>
		/// Collects the topmost conflicting nodes: once a node is in conflict, its children are not
		/// searched.
		/// </summary>
		public static void FillConflictsList(List<FileTransmission> list, List<FileTransmission> conflictsTree) {
			foreach (FileTransmission transfer in list) {
				if (transfer.ConflictExists) {
					conflictsTree.Add(transfer);
				} else if (transfer.Children.Count > 0) {
					FillConflictsList(transfer.Children, conflictsTree);
				}
			}
		}

		public void CancelTransfer(FSElement elementToCancel) {
			lock (padlock) {
				CancelTransfer(elementToCancel, this._transfers);
			}
		}

		/// <summary>
		/// Within each list, the first node whose source or destination equals the element is
		/// cancelled and the scan of that list stops; nodes that do not match are searched through
		/// their children.
		/// </summary>
		private void CancelTransfer(FSElement elementTocancel, List<FileTransmission> list) {
			foreach (FileTransmission transfer in list) {
				if (transfer.SourcePath.Equals(elementTocancel) || transfer.DestinationPath.Equals(elementTocancel)) {
					// The manager relays this node's canceled-finished event to its own listeners.
					transfer.TransferCanceledFinished += new TransmissionEventHandler(item_TransferCanceledFinished);
					transfer.Cancel();
					break;
				} else if (transfer.Children != null && transfer.Children.Count > 0) {
					CancelTransfer(elementTocancel, transfer.Children);
				}
			}
		}

		private void item_TransferCanceledFinished(object sender, TransmissionEventArgs e) {
			if (this.TransferCanceledFinished != null) {
				this.TransferCanceledFinished.Invoke(sender, e);
			}
		}

		/// <summary>
		/// Daemon loop on mainThread. WaitOne returns true once StopDaemon sets the handle, which
		/// ends the loop; otherwise it returns false after 500 ms and another pass runs.
		/// </summary>
		public void ManageTransfers() {
			do {
				lock (this.padlock) {
					StartTransfers(this._transfers);
				}

				lock (padlock) {
					CleanTransfers(this._transfers);
				}

				if (this._transfers.Count == 0 && this._daemonStarted && this._currentTransfers == 0) {
					StopDaemon();
				}
			} while (!this._waitHandle.WaitOne(500));
		}

		/// <summary>
		/// Starts a BackgroundWorker for each pending node until four are running. A node's
		/// children are only reached once that node is Finished, so a folder's content starts after
		/// its directory exists.
		/// </summary>
		private void StartTransfers(List<FileTransmission> transfers) {
			if (this._currentTransfers < this.maxConcurrentTransfers) {
				foreach (FileTransmission transfer in transfers) {
					if (transfer.Pending && this._currentTransfers < this.maxConcurrentTransfers) {
						BackgroundWorker transferWorker = new BackgroundWorker();
						transferWorker.DoWork += new DoWorkEventHandler(transfer.Transfer);
						transferWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TransferThreadTerminated);
						transferWorker.RunWorkerAsync();
						this._currentTransfers++;
					}

					if (transfer.Finished && this._currentTransfers < this.maxConcurrentTransfers && transfer.Children.Count > 0) {
						StartTransfers(transfer.Children);
					}
				}
			}
		}

		/// <summary>
		/// Removes leaf nodes that finished, were cancelled or failed; i steps back so the element
		/// that moves into the freed slot is not skipped. A node with children stays until a later
		/// pass has emptied its Children list.
		/// </summary>
		private void CleanTransfers(List<FileTransmission> transfers) {
			for (int i = 0; i < transfers.Count; i++) {
				FileTransmission transfer = transfers[i];
				if (transfer.Children.Count > 0) {
					CleanTransfers(transfer.Children);
				} else if (transfer.Finished || transfer.Canceled || transfer.Error) {
					transfers.Remove(transfer);
					i--;
				}
			}
		}

		/// <summary>
		/// Worker completion handler; the result is the FileTransmission that Transfer put into
		/// arg.Result. When no worker is running and no node is pending or waiting on a conflict,
		/// TransfersComplete fires with null arguments and the daemon stops.
		/// </summary>
		private void TransferThreadTerminated(object sender, RunWorkerCompletedEventArgs e) {
			lock (padlock) {
				this._currentTransfers--;

				FileTransmission transfer = e.Result as FileTransmission;
				if (transfer != null && this.TransferComplete != null) {
					TransferComplete(this, new TransmissionEventArgs(transfer));
				}

				int total = GetTransfersLeftCount(this._transfers);
				if (this._currentTransfers == 0 && total == 0) {
					if (TransfersComplete != null) {
						TransfersComplete(this, null);
					}

					StopDaemon();
				}
			}
		}

		private int GetTotalTransfered(List<FileTransmission> transfers, int totalTransfered = 0) {
			foreach (var transfer in transfers) {
				if (transfer.Finished) {
					totalTransfered++;
				}

				if (transfer.Children.Count > 0) {
					totalTransfered += GetTotalTransfered(transfer.Children, totalTransfered);
				}
			}

			return totalTransfered;
		}

		/// <summary>
		/// Counts nodes that are still pending or waiting on a conflict across the tree; the caller
		/// only checks whether the result is zero.
		/// </summary>
		private int GetTransfersLeftCount(List<FileTransmission> transfers, int transfersLeft = 0) {
			foreach (var transfer in transfers) {
				if (transfer.Pending || transfer.ConflictExists) {
					transfersLeft++;
				}

				if (transfer.Children.Count > 0) {
					transfersLeft += GetTransfersLeftCount(transfer.Children, transfersLeft);
				}
			}

			return transfersLeft;
		}

		/// <summary>
		/// Reset clears any earlier stop signal; without it the new loop would end after its first
		/// pass. A new thread is created on each start.
		/// </summary>
		public void StartDaemon() {
			this._waitHandle.Reset();
			mainThread = new Thread(ManageTransfers);
			mainThread.Start();
			this._daemonStarted = true;

			if (this.DaemonStarted != null) {
				this.DaemonStarted(this, new TransmissionManagerEventArgs(DateTime.Now));
			}
		}

		/// <summary>
		/// Setting the handle ends the loop at its next wait; the thread is not joined.
		/// </summary>
		public void StopDaemon() {
			this._daemonStarted = false;
			this._waitHandle.Set();

			if (this.DaemonStopped != null) {
				this.DaemonStopped(this, new TransmissionManagerEventArgs(DateTime.Now));
			}
		}

		public bool IsTransferring() {
			return this._daemonStarted;
		}

		/// <summary>
		/// Every node in every tree is cancelled before the daemon is told to stop.
		/// </summary>
		public void CancelAllAndStop() {
			lock (padlock) {
				DoActionOnTransfers(delegate(FileTransmission t) { t.Cancel(); }, this._transfers);
			}
			StopDaemon();
		}

		/// <summary>
		/// Applies the user's choice to a conflicting transmission, and with applyForAll to every
		/// conflicting node in all trees. The given transfer's own flag is always cleared at the
		/// end, which is all Overwrite does for it alone. The daemon is then started again if it
		/// had stopped, so cleared nodes get picked up.
		/// </summary>
		public void ResolveTransferConflict(FileTransmission transfer, ConflictAction action, bool applyForAll) {
			lock (padlock) {
				switch (action) {
					case ConflictAction.Overwrite:
						if (applyForAll) {
							DoActionOnTransfers(t => { if (t.ConflictExists) { t.ConflictExists = false; } }, this._transfers);
						}

						break;
					case ConflictAction.Rename:
						// Only an unfinished file is renamed; when no free name is found, the
						// destination stays as it is but the conflict is still cleared.
						if (transfer.ConflictExists && !transfer.Finished && transfer.SourcePath is FSFile) {
							string newName = ConflictNameGenerator.FindNewName(transfer.SourcePath as FSFile, transfer.DestinationPath.Parent as FSFolder);

							if (newName != null) {
								ConflictNameGenerator.RenameDestinationFile(transfer, newName);
							}

							transfer.ConflictExists = false;
						}

						if (applyForAll) {
							DoActionOnTransfers(t => {
								if (t.ConflictExists && !t.Finished && t.SourcePath is FSFile) {
									string newName = ConflictNameGenerator.FindNewName(t.SourcePath as FSFile, t.DestinationPath.Parent as FSFolder);

									if (newName != null) {
										ConflictNameGenerator.RenameDestinationFile(t, newName);
									}

									t.ConflictExists = false;
								}
							}, this._transfers);
						}


						break;
					// A skipped folder is cancelled with its content, as Cancel reaches the children.
					case ConflictAction.Skip:
					case ConflictAction.SkipFolder: {
							transfer.Cancel();
							if (applyForAll) {
								DoActionOnTransfers(t => { if (t.ConflictExists && !t.Finished) { t.Cancel(); t.ConflictExists = false; } }, this._transfers);
							}
						}

						break;
					case ConflictAction.Cancel: {
							DoActionOnTransfers(t => { if (t.ConflictExists && !t.Finished) { t.Cancel(); t.ConflictExists = false; } }, this._transfers);
						}

						break;
					case ConflictAction.MergeFolder: {
							// Marking the folder Finished keeps its Transfer from running and lets
							// StartTransfers go straight to its children, which then write into
							// the existing folder.
							transfer.Finished = true;
						}
						break;
				}

				transfer.ConflictExists = false;

				if (!this._daemonStarted) {
					StartDaemon();
				}
			}
		}

		/// <summary>
		/// Pre-order walk: the action runs on each node before its children.
		/// </summary>
		private void DoActionOnTransfers(Action<FileTransmission> action, List<FileTransmission> transfers) {
			for (int i = 0; i < transfers.Count; i++) {
				FileTransmission transfer = transfers[i];
				action(transfer);
				if (transfer.Children.Count > 0) {
					DoActionOnTransfers(action, transfer.Children);
				}
			}
		}
	}
}
