/*
 * Runs one copy of a file or folder between two connectors and reports its progress through
 * events. A FileTransmissionManager calls Transfer on a BackgroundWorker. Cancel, Pause and Resume
 * come from other threads and reach the copy loop through flags guarded by a private lock. A
 * folder only creates its destination directory; its content is a tree of child transmissions,
 * which the manager starts once the folder is Finished. Each run borrows a send and a receive
 * endpoint from the connectors and hands them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace FTP.Data {
	public class FileTransmission {
		/// <summary>
		/// Bytes asked for on each read or TransferData call; it is static, so every instance
		/// shares it.
		/// </summary>
		public static int _transferBlockSize = 65536;
		public FileTransmissionManager Manager { get; set; }
		public FileTransmission ParentTransmission { get; set; }
		public Connector SourceConnection { get; protected set; }
		public FSElement SourcePath { get; protected set; }

		public Connector DestinationConnection { get; protected set; }
		public FSElement DestinationPath { get; protected set; }
		public TransferType TransferType { get; set; }
		public List<FileTransmission> Children { get; set; }
		public bool Transferring { get; set; }
		public long Transferred { get; set; }
		public bool Finished { get; set; }
		public bool Canceled { get; set; }
		public bool Paused { get; set; }
		public bool Error { get; set; }
		/// <summary>
		/// Taken from the source element's size at construction; the copy loops run until this many
		/// bytes have been counted.
		/// </summary>
		public long TotalToTransfer { get; protected set; }
		public bool ConflictExists { get; set; }
		/// <summary>
		/// A transmission waiting on a conflict is not pending, so the manager does not start it
		/// until the conflict is resolved.
		/// </summary>
		public bool Pending { get { return !Transferring && !Canceled && !Finished && !Error && !ConflictExists; } }
		/// <summary>
		/// Canceled counts as started, so a transmission cancelled before it ever ran still reports
		/// Started.
		/// </summary>
		public bool Started { get { return Transferring || Canceled || Finished || Error; } }
		public event TransmissionEventHandler TransferStarted;

		public event TransmissionEventHandler TransferFinished;

		public event TransmissionEventHandler TransferCanceled;

		public event TransmissionEventHandler TransferCanceledFinished;

		public event TransmissionEventHandler TransferPaused;

		public event TransmissionEventHandler TransferResumed;

		public event TransmissionEventHandler TransferErrorOccured;

		public event DataTransmissionEventHandler DataTransferred;
		private readonly Object _lock = new Object();
		/// <summary>
		/// Last cumulative byte count seen by the S3 progress callback, kept to turn running totals
		/// into increments.
		/// </summary>
		private long previousTransferedBytes;

		internal FileTransmission(Connector sourceConnection, FSElement sourceElement, Connector destinationConnection, FSElement destinationElement, FileTransmission parentTransmission) {
			this.SourceConnection = sourceConnection;
			this.SourcePath = sourceElement;

			this.DestinationConnection = destinationConnection;
			this.DestinationPath = destinationElement;

			this.ParentTransmission = parentTransmission;

			this.Children = new List<FileTransmission>();
			this.TotalToTransfer = sourceElement.Size;
			// A local source means data goes out to the other side, so it is an upload; any other
			// source makes it a download.
			this.TransferType = sourceConnection is LocalDriveConnector ? TransferType.Upload : TransferType.Download;
		}

		/// <summary>
		/// The S3 callback reports a running total, so only the difference from the previous total
		/// is added: totals of 100 then 250 add 100 and then 150.
		/// </summary>
		private void UploadFileProgressCallback(object sender, Amazon.S3.Transfer.UploadProgressArgs e) {
			var increment = e.TransferredBytes - previousTransferedBytes;
			this.Transferred += increment;
			previousTransferedBytes = e.TransferredBytes;

			if (this.DataTransferred != null) {
				this.DataTransferred.Invoke(this, new DataTransmissionEventArgs((int)increment, this));
			}
		}

		/// <summary>
		/// Sets arg.Result to this instance so the manager's completion handler knows which
		/// transmission ended.
		/// </summary>
		public void Transfer(object sender, DoWorkEventArgs arg) {
			this.Transferring = true;

			if (this.TransferStarted != null)
				this.TransferStarted.Invoke(this, new TransmissionEventArgs(this));

			arg.Result = this;

			Transfer sourceTransfer = null;
			Transfer destinationTransfer = null;
			try {
				// The receive side is prepared for files and folders alike; a folder uses it only
				// to create the directory.
				destinationTransfer = this.DestinationConnection.PrepareReceive(this.DestinationPath);

				if (this.SourcePath is FSFile) {
					sourceTransfer = this.SourceConnection.PrepareSend(this.SourcePath);
					// Registers the endpoint pair with the global manager; EndTransfer in the
					// finally block is its counterpart.
					TransmissionManager.GlobalTransmissionManager.Instance.BeginTransfer(sourceTransfer, destinationTransfer, this.SourcePath, this.DestinationPath);

					if (this.DestinationConnection is S3Connector) {
						int transferedBytes = 0;
						int readBytes = 0;

						// For an S3 destination the whole source is read into memory first and
						// then written in one call, so progress comes from the S3 callback rather
						// than from this loop.
						MemoryStream ms = new MemoryStream();
						// A source that returns zero bytes before TotalToTransfer is reached ends
						// this loop early.
						while (transferedBytes < this.TotalToTransfer) {
							byte[] chunk = sourceTransfer.Read(_transferBlockSize, out readBytes);
							if (readBytes <= 0)
								break;
							ms.Write(chunk, 0, readBytes);
							transferedBytes += readBytes;
						}

						(destinationTransfer as S3Transfer).Handler = UploadFileProgressCallback;
						(destinationTransfer as S3Transfer).Write(ms);

					} else {
						int transferedBytes = 0;

						// Copies block by block until the expected size is counted, a block of
						// zero bytes comes back or the transmission is cancelled.
						while (this.Transferred < this.TotalToTransfer) {
							lock (this._lock)
								if (this.Canceled)
									break;

							// While paused, polls every 200 ms; Cancel clears Paused, so a cancel
							// also ends this wait.
							while (this.Paused && !this.Canceled)
								System.Threading.Thread.Sleep(200);

							transferedBytes = TransmissionManager.GlobalTransmissionManager.Instance.TransferData(sourceTransfer, destinationTransfer, _transferBlockSize, this);
							if (transferedBytes <= 0)
								break;
							this.Transferred += transferedBytes;
							if (this.DataTransferred != null)
								this.DataTransferred.Invoke(this, new DataTransmissionEventArgs(transferedBytes, this));
						}
					}
				} else if (this.SourcePath is FSFolder) {
					destinationTransfer.CreateDir(this.DestinationPath as FSFolder);
				}

				// A cancelled file that already received bytes has its partial destination
				// deleted; Finished stays false, so the manager never starts this node's children.
				if (this.Canceled) {
					if (this.DestinationPath is FSFile && this.Transferred != 0) {
						this.DestinationConnection.DeleteFile(this.DestinationPath as FSFile, true);
					}

					if (this.TransferCanceledFinished != null) {
						this.TransferCanceledFinished.Invoke(this, new TransmissionEventArgs(this));
					}
				} else {
					this.Finished = true;
					if (this.TransferFinished != null) {
						this.TransferFinished.Invoke(this, new TransmissionEventArgs(this));
					}
				}
			} catch (Exception e) {
				// Any failure while preparing or copying marks the transmission as failed and
				// withdraws it from the global manager.
				this.Error = true;

				if (this.TransferErrorOccured != null) {
					this.TransferErrorOccured.Invoke(this, new TransmissionEventArgs(this, e));
				}

				TransmissionManager.GlobalTransmissionManager.Instance.CancelTransfer(this);
			} finally {
				this.Transferring = false;

				try {
					// The receiving end is closed even when closing the sending end fails, so
					// both pooled connections go back.
					try {
						if (sourceTransfer != null) {
							this.SourceConnection.EndSend(sourceTransfer);
						}
					} finally {
						if (destinationTransfer != null) {
							this.DestinationConnection.EndReceive(destinationTransfer);
						}
					}
				} catch (Exception e) {
					this.Error = true;

					if (this.TransferErrorOccured != null) {
						this.TransferErrorOccured.Invoke(this, new TransmissionEventArgs(this, e));
					}

					TransmissionManager.GlobalTransmissionManager.Instance.CancelTransfer(this);
				} finally {
					// EndTransfer needs both endpoints, so it is skipped when preparation failed
					// before both were obtained.
					if (sourceTransfer != null && destinationTransfer != null) {
						TransmissionManager.GlobalTransmissionManager.Instance.EndTransfer(
							sourceTransfer, destinationTransfer, this.SourcePath, this.DestinationPath);
					}
				}
			}
		}

		/// <summary>
		/// Sets the flag under the same lock the copy loop reads, then cancels every child and
		/// passes this instance's canceled-finished handlers down, so those listeners also hear
		/// about each child.
		/// </summary>
		public void Cancel() {
			lock (this._lock) {
				this.Canceled = true;
				// Clearing Paused releases the pause wait in Transfer, so the loop can see the
				// cancel.
				this.Paused = false;
			}

			for (int i = 0; i < this.Children.Count; i++) {
				if (this.TransferCanceledFinished != null) {
					this.Children[i].TransferCanceledFinished += this.TransferCanceledFinished;
				}
				this.Children[i].Cancel();
			}

			TransmissionManager.GlobalTransmissionManager.Instance.CancelTransfer(this);

			if (this.TransferCanceled != null) {
				this.TransferCanceled.Invoke(this, new TransmissionEventArgs(this));
			}
		}

		public void Pause() {
			lock (this._lock)
				this.Paused = true;

			if (this.TransferPaused != null)
				this.TransferPaused.Invoke(this, new TransmissionEventArgs(this));
		}

		public void Resume() {
			lock (this._lock) {
				this.Paused = false;
			}

			if (this.TransferResumed != null)
				this.TransferResumed.Invoke(this, new TransmissionEventArgs(this));
		}

		public override string ToString() {
			// A transmission is shown as its destination's full path.
			return this.DestinationPath.FullPath;
		}
	}
}
