using FTP.Controls;
using FTP.Data;
using FTP.Resources.Local;
using FTP.ViewModel;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;

namespace FTP.Shared
{
	/// <summary>
	/// Class that is meant to act as a resolver when there are name conflicts inside the destination folder.
	/// </summary>
	/// <seealso cref="FTP.Shared.DuplicateChecker" />
	public class TransferDuplicateChecker : DuplicateChecker
	{
		/// <summary>
		/// Resolves a conflict by asking the user what to do, applying the needed action and returning the result of the user's choice.
		/// </summary>
		/// <param name="transfer">The transfer to resolve the conflict for.</param>
		/// <param name="conflictsCount">The number of conflicts of the same transfer.</param>
		/// <param name="applyForAll">
		/// If true, it enables the auto-resolution for all the <paramref name="conflictsCount"/> conflicts.
		/// </param>
		/// <returns>
		/// The action that was selected to resolve the conflict.
		/// </returns>
		public static FTP.Data.TransmissionManager.ConflictAction AskUserToResolveConflict( FileTransmission transfer, int conflictsCount, out bool applyForAll )
		{
			// Both paths are wrapped in view models only to compare kinds and read names for the
			// dialog.
			ElementViewModel duplicate = new ElementViewModel( transfer.DestinationPath, null );
			ElementViewModel source = new ElementViewModel( transfer.SourcePath, null );
			int upcomingConflictsCount = conflictsCount;
			// Replace is the fallback if the dialog returns a value not handled below.
			Data.TransmissionManager.ConflictAction conflictAction = Data.TransmissionManager.ConflictAction.Overwrite;
			//If source and destination items are both folders, we're going to display a dialog where the user can merge them or rename the destination.
			if ( duplicate.Element is FSFolder && source.Element is FSFolder )
			{
				DuplicateFolderDialogResult result = ShowFolderDialog( source, duplicate, out applyForAll, upcomingConflictsCount );
				switch ( result )
				{
					case DuplicateFolderDialogResult.Merge:
						conflictAction = Data.TransmissionManager.ConflictAction.MergeFolder;
						break;

					case DuplicateFolderDialogResult.Skip:
						conflictAction = Data.TransmissionManager.ConflictAction.SkipFolder;
						break;

					case DuplicateFolderDialogResult.Cancel:
						conflictAction = Data.TransmissionManager.ConflictAction.Cancel;
						break;
				}
				return conflictAction;
			}
			//The two items are surely different
			int indexResolver = 2;
			// The suggested keep-both name is searched among the destination's siblings, starting
			// at 2 as in renaming.
			string newTitle = FindNewName( duplicate.Name, duplicate.Element.Parent.Childs, ref indexResolver );

			DuplicateDialogResult dialogResult = ShowDialog( source, duplicate, newTitle, out applyForAll, upcomingConflictsCount );

			switch ( dialogResult )
			{
				case DuplicateDialogResult.DuplicateDialogResultMove:
					conflictAction = Data.TransmissionManager.ConflictAction.Overwrite;
					break;

				case DuplicateDialogResult.DuplicateDialogResultDontMove:
					conflictAction = Data.TransmissionManager.ConflictAction.Skip;
					break;

				case DuplicateDialogResult.DuplicateDialogResultMoveBoth:
					conflictAction = Data.TransmissionManager.ConflictAction.Rename;
					break;

				case DuplicateDialogResult.DuplicateDialogResultSkip:
					// Skip and Don't Move both map to Ignore, so callers cannot tell them apart.
					conflictAction = Data.TransmissionManager.ConflictAction.Skip;
					break;

				case DuplicateDialogResult.DuplicateDialogResultCancel:
					conflictAction = Data.TransmissionManager.ConflictAction.Cancel;
					break;
			}
			return conflictAction;
		}

		/// <summary>
		/// Displays a dialog to inform the user that a conflict between two elements has occurred.
		/// </summary>
		/// <param name="original">The original element.</param>
		/// <param name="duplicate">The conflicting element.</param>
		/// <param name="newName">New name if the user chooses to keep both.</param>
		/// <param name="applyForAll">if set to <c>true</c> the result for the dialog will be reused for every conflict until <c>upcomingConflictsCount</c>.</param>
		/// <param name="upcomingConflictsCount">The number of conflicts that are to follow. If zero, the option to automatically resolve conflicts for X more times (where X is upcomingConflictsCount) won't appear.</param>
		/// <returns>The user's choice in how to resolve the conflict.</returns>
		private static DuplicateDialogResult ShowDialog( ElementViewModel original, ElementViewModel duplicate, string newName, out bool applyForAll, int upcomingConflictsCount )
		{
			DuplicateDialog dialog = new DuplicateDialog();
			DuplicateDialogViewModel d = new DuplicateDialogViewModel( original, duplicate );
			d.HasMultipleDuplicate = upcomingConflictsCount > 0;
			d.ConflictsCount = upcomingConflictsCount;
			d.NewName = newName;
			d.AssociatedWindow = dialog;
			dialog.DataContext = d;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.Owner = Application.Current.MainWindow;
			// ShowDialog blocks until the window closes, so Result and KeepForAll are final when
			// read.
			dialog.ShowDialog();
			// Clearing the window reference after closing stops the view model holding the closed
			// window.
			d.AssociatedWindow = null;
			applyForAll = d.KeepForAll;
			return d.Result;
		}

		/// <summary>
		/// Displays a dialog to inform the user that a conflict between two elements has occurred.
		/// </summary>
		/// <param name="original">The original element.</param>
		/// <param name="duplicate">The conflicting element.</param>
		/// <param name="applyForAll">if set to <c>true</c> the result for the dialog will be reused for every conflict until <c>upcomingConflictsCount</c>.</param>
		/// <param name="upcomingConflictsCount">The number of conflicts that are to follow. If zero, the option to automatically resolve conflicts for X more times (where X is upcomingConflictsCount) won't appear.</param>
		/// <returns>The user's choice in how to resolve the conflict.</returns>
		private static DuplicateFolderDialogResult ShowFolderDialog( ElementViewModel original, ElementViewModel duplicate, out bool applyForAll, int upcomingConflictsCount )
		{
			DuplicateFolderDialog dialog = new DuplicateFolderDialog();
			DuplicateFolderDialogViewModel d = new DuplicateFolderDialogViewModel( original, duplicate );
			d.AssociatedWindow = dialog;
			d.HasMultipleDuplicate = upcomingConflictsCount > 0;
			d.ConflictsCount = upcomingConflictsCount;
			dialog.DataContext = d;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.Owner = Application.Current.MainWindow;
			dialog.ShowDialog();
			d.AssociatedWindow = null;
			applyForAll = d.KeepForAll;
			return d.Result;
		}
	}
}
