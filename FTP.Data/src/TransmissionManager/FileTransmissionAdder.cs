/*
 * Turns a list of copy requests into trees of FileTransmission objects and marks each node whose
 * destination already exists. CreateTransfersTree runs on a BackgroundWorker and borrows one
 * pooled connection per side. For a file request it lists the destination folder. For a folder
 * request it mirrors the whole source tree under the destination, then compares that plan with
 * what already exists to collect conflicting paths. A private overload walks the source and
 * planned destination together to create the nodes. The result is the list of root nodes, or a
 * FileTransmissionAdderFailureInfo when a connection or listing step throws.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
#endregion

namespace FTP.Data.TransmissionManager{
	public class FileTransmissionAdder {
		/// <summary>
		/// Root nodes collected by the private overload; a new list is made on each run.
		/// </summary>
		private List<FileTransmission> _localTransfers;

		/// <summary>
		/// An argument that is not a request list leaves Result null, which the manager's
		/// completion handler ignores.
		/// </summary>
		public void CreateTransfersTree(object sender, DoWorkEventArgs arg) {
			List<NewTransferData> newTransferList = arg.Argument as List<NewTransferData>;

			PooledConnection sourceConnection = null;
			PooledConnection destConnection = null;

			if (newTransferList != null) {
				this._localTransfers = new List<FileTransmission>();
				List<string> conflicts = new List<string>();
				List<string> retrievedDirs = new List<string>();

				foreach (NewTransferData data in newTransferList) {
					// Connections are taken from the first request's connectors and reused for
					// every later request.
					if (sourceConnection == null || destConnection == null) {
						try {
							sourceConnection = data.SourceConnection.GetPooledConnection();
							destConnection = data.DestinationConnection.GetPooledConnection();
						} catch (Exception e) {
							// Any failure aborts the whole batch: both connections are released
							// and the full request list is returned with the message.
							arg.Result = new FileTransmissionAdderFailureInfo() { ErrorMessage = e.Message, TransferList = newTransferList };

							if (sourceConnection != null) { sourceConnection.Connector.ReleasePooledConnection(sourceConnection); }
							if (destConnection != null) { destConnection.Connector.ReleasePooledConnection(destConnection); }

							return;
						}
					}

					try {
						if (data.SourceElement is FSFile) {
							if (data.DestinationElement is FSFolder) {
								// Each destination folder is listed at most once per run, tracked
								// by its full path.
								if (!retrievedDirs.Contains(data.DestinationElement.FullPath)) {
									destConnection.Connector.RetrieveChilds((FSFolder)data.DestinationElement, false, true);
									retrievedDirs.Add(data.DestinationElement.FullPath);
								}

								// For example, a destination folder /home with separator / and a
								// source file a.txt give /home/a.txt.
								String newPath = data.DestinationElement.FullPath + destConnection.Connector.PathSeparator + data.SourceElement.Name;
								FSFile newFile = new FSFile(data.SourceElement.Name, newPath);

								FSFolder parentFolder = (data.DestinationElement as FSFolder);

								// A same-named item already in the folder becomes the destination
								// and its path is recorded as a conflict. The request is changed
								// in place, so a later failure info carries destinations already
								// resolved.
								FSElement alreadyExistingFile = (data.DestinationElement as FSFolder).Childs.FirstOrDefault(e => e.Name == data.SourceElement.Name);
								if (alreadyExistingFile != null) {
									// Conflict with the destination file, need to indicate
									conflicts.Add(alreadyExistingFile.FullPath);
									data.DestinationElement = alreadyExistingFile;
								} else {
									data.DestinationElement = newFile;
								}

								data.DestinationElement.Parent = parentFolder;
							}
						} else {
							// We need the app to see all the (sub)files/folders in the source folder
							sourceConnection.Connector.RetrieveChilds((FSFolder)data.SourceElement, true, true);

							// If the folder is already present on destination's side we need to know
							String newPath = data.DestinationElement.FullPath + data.DestinationConnection.PathSeparator + data.SourceElement.Name;
							// The planned folder exists only as objects; nothing is created on the
							// destination side here.
							data.DestinationElement = new FSFolder(data.SourceElement.Name, newPath);

							// Lookup for conflicts. Also create destination folders tree
							CreateChildsTree((FSFolder)data.SourceElement, (FSFolder)data.DestinationElement, data.DestinationConnection.PathSeparator);

							// Get destination folder structure to allow detection of conflicts
							FSFolder destinationTarget = new FSFolder((FSFolder)data.DestinationElement);
							// Only an existing destination folder can conflict; its actual content
							// is listed into a separate object so the plan and the real tree can
							// be compared.
							if (destConnection.Connector.DirectoryExists(destinationTarget)) {
								destConnection.Connector.RetrieveChilds(destinationTarget, true, true);
								conflicts.AddRange(CompareDestinationTargetToActual((FSFolder)data.DestinationElement, destinationTarget));
							}
						}

						CreateTransfersTree(data.SourceConnection, data.SourceElement, data.DestinationConnection, data.DestinationElement, null, conflicts);
					} catch (Exception e) {
						arg.Result = new FileTransmissionAdderFailureInfo() { ErrorMessage = e.Message, TransferList = newTransferList };

						if (sourceConnection != null) { sourceConnection.Connector.ReleasePooledConnection(sourceConnection); }
						if (destConnection != null) { destConnection.Connector.ReleasePooledConnection(destConnection); }

						return;
					}
				}

				if (sourceConnection != null) { sourceConnection.Connector.ReleasePooledConnection(sourceConnection); }
				if (destConnection != null) { destConnection.Connector.ReleasePooledConnection(destConnection); }

				arg.Result = this._localTransfers;
			}
		}

		/// <summary>
		/// Creates a node whose conflict flag depends on whether its destination's full path is in
		/// the conflict list, and attaches it to its parent or to the roots. For a folder it
		/// recurses into each source child that has a same-named entry in the planned destination
		/// folder; source children without one get no node.
		/// </summary>
		private void CreateTransfersTree(Connector sourceConnection, FSElement sourceElement, Connector destinationConnection, FSElement destinationElement, FileTransmission parentTransmission, List<string> conflicts) {
			// Create new transfer
			FileTransmission newTransfer = new FileTransmission(sourceConnection, sourceElement, destinationConnection, destinationElement, parentTransmission);
			// Check for file conflict
			newTransfer.ConflictExists = conflicts.Contains(destinationElement.FullPath);

			if (sourceElement is FSFolder) {
				// If folder, add it
				if (parentTransmission != null) {
					parentTransmission.Children.Add(newTransfer);
				} else {
					this._localTransfers.Add(newTransfer);
				}

				// Recursive call to fill-in the sub-tree
				foreach (FSElement elt in (sourceElement as FSFolder).Childs) {
					FSElement eq = (destinationElement as FSFolder).Childs.FirstOrDefault(t => t.Name.Equals(elt.Name));
					if (eq != null)
						CreateTransfersTree(sourceConnection, elt, destinationConnection, eq, newTransfer, conflicts);
				}
			} else if (sourceElement is FSFile) {
				if (parentTransmission != null) {
					parentTransmission.Children.Add(newTransfer);
				} else {
					this._localTransfers.Add(newTransfer);
				}
			}
		}

		/// <summary>
		/// Copies the source tree under destinationRootDir, giving each copy the destination
		/// folder's path plus separator plus its name, so every source item has a planned
		/// destination path.
		/// </summary>
		private static void CreateChildsTree(FSFolder treeToCopy, FSFolder destinationRootDir, String pathSeparator) {
			foreach (FSElement elt in treeToCopy.Childs) {
				if (elt is FSFolder) {
					// We create a copy of the folder to sync it with destinationRootDir
					FSFolder copyOfElt = new FSFolder(elt as FSFolder);
					copyOfElt.FullPath = destinationRootDir.FullPath + pathSeparator + copyOfElt.Name;
					destinationRootDir.AddChild(copyOfElt);

					CreateChildsTree(elt as FSFolder, copyOfElt, pathSeparator);
				} else {
					// Do the same thing with the file (except it contains no child so no recursive call)
					FSFile copyOfElt = new FSFile(elt as FSFile);
					copyOfElt.FullPath = destinationRootDir.FullPath + pathSeparator + copyOfElt.Name;
					destinationRootDir.AddChild(copyOfElt);
				}
			}
		}

		/// <summary>
		/// The existing folder itself always counts as a conflict, followed by every planned path
		/// that also exists inside it.
		/// </summary>
		private List<string> CompareDestinationTargetToActual(FSFolder target, FSFolder actual) {
			List<String> conflicts = new List<String>();

			// If we have copied the whole folder, that means that it already exists, and is in conflict
			conflicts.Add(target.FullPath);

			// Recursive call to lookup conflicts in sub-tree
			conflicts.AddRange(this.ConflictsLookup(target, actual));

			return conflicts;
		}

		/// <summary>
		/// Matches by full path: folders against the actual folder's sub-folders, files against all
		/// its children. A planned folder that does not exist yet is not searched further, since
		/// nothing below it can exist.
		/// </summary>
		private List<string> ConflictsLookup(FSFolder target, FSFolder actual) {
			List<string> conflictList = new List<string>();

			foreach (FSElement elt in target.Childs) {
				if (elt is FSFolder) {
					FSFolder targetFolder = elt as FSFolder;
					FSFolder actualFolder = actual.ChildsFolders.FirstOrDefault(f => f.FullPath.Equals(targetFolder.FullPath)) as FSFolder;
					if (actualFolder != null) {
						conflictList.Add(actualFolder.FullPath);
						conflictList.AddRange(this.ConflictsLookup(targetFolder, actualFolder));
					}
				} else {
					FSFile targetFile = elt as FSFile;
					FSFile actualFile = actual.Childs.FirstOrDefault(f => f.FullPath.Equals(targetFile.FullPath)) as FSFile;
					if (actualFile != null) {
						conflictList.Add(actualFile.FullPath);
					}
				}
			}

			return conflictList;
		}
	}
}
