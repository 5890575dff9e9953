using System;
using System.Collections.Generic;
using FTP.Data;
using FTP.Data.TransmissionManager;
using FTP.Properties;
using FTP.ViewModel.Preferences;

namespace FTP.Shared
{
    /// <summary>
    /// Resolves the name clashes of queued transfers: with the automatic action the preferences give
    /// for uploads or downloads, else by asking the user, one clash after the other, until an answer
    /// is applied to all.
    /// </summary>
    public class ConflictPresenter
    {
        public void GenerateConflictUI(List<FileTransmission> conflicts, Action<FileTransmission, ConflictAction, bool> resolve)
        {
            Tools.PerformOnMainThread(() =>
            {
                for (int i = 0; i < conflicts.Count; i++)
                {
                    FileTransmission transfer = conflicts[i];
                    bool applyForAll;
                    ConflictAction action = GetAction(transfer, conflicts.Count - i - 1, out applyForAll);
                    resolve(transfer, action, applyForAll);
                    if (applyForAll || action == ConflictAction.Cancel)
                        break;
                }
            });
        }

        /// <summary>
        /// The automatic action chosen in the preferences for a file, else the user's answer.
        /// </summary>
        public static ConflictAction GetAction(FileTransmission transfer, int upcomingConflicts, out bool applyForAll)
        {
            ConflictAutomaticAction automatic = transfer.TransferType == TransferType.Upload ? Settings.Default.OnUploadConflict : Settings.Default.OnDownloadConflict;
            applyForAll = false;
            if (transfer.SourcePath is FSFile)
            {
                switch (automatic)
                {
                    case ConflictAutomaticAction.Replace:
                        return ConflictAction.Overwrite;
                    case ConflictAutomaticAction.Rename:
                        return ConflictAction.Rename;
                    case ConflictAutomaticAction.Ignore:
                        return ConflictAction.Skip;
                }
            }
            return TransferDuplicateChecker.AskUserToResolveConflict(transfer, upcomingConflicts, out applyForAll);
        }
    }
}
