/*
 * Helpers over a name-keyed dictionary of element lists and over trees of FileTransmission, where
 * each transmission may hold child transmissions. The tree walks recurse depth-first through
 * Children and run a caller-supplied action on the nodes they select.
 */
using System.Collections.Generic;
using FTP.ViewModel;
using FTP.Data;
using System;

namespace FTP.Shared.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Get-or-add: a missing key gets a new empty list, stored so later calls return that same
        /// list.
        /// </summary>
        public static List<ElementViewModel> GetItem(this Dictionary<string, List<ElementViewModel>> list, string item)
        {
            if (!list.ContainsKey(item))
            {
                list.Add(item, new List<ElementViewModel>());
            }
            return list[item];       
        }

        public static void ExecuteActionOnAllConflicts(this List<FileTransmission> list, Action<FileTransmission> action, ConflictResolveFilter filter)
        {
            foreach (var transf in list)
            {
                if (transf.ConflictExists)
                {
                    // The filter is checked against the runtime type of SourcePath; a parent is
                    // handled before its children.
                    if (filter == ConflictResolveFilter.Both ||
                        (filter == ConflictResolveFilter.FilesOnly && transf.SourcePath is FSFile) ||
                        (filter == ConflictResolveFilter.FoldersOnly && transf.SourcePath is FSDirectory)) 
                        action(transf);
                }
                // Children are walked whether or not their parent had a conflict.
                if (transf.Children != null && transf.Children.Count > 0)
                {
                    ExecuteActionOnAllConflicts(transf.Children, action, filter);
                }

            }
        }
        /// <summary>
        /// Runs the action only on leaves, never on a node that has children; for A with children B
        /// and C, where B has child D, the action gets D, then C.
        /// </summary>
        public static void ExecuteActionOnChildren(this List<FileTransmission> list, Action<FileTransmission> action)
        {
            foreach (var transf in list)
            {
                if (transf.Children != null && transf.Children.Count > 0)
                {
                    ExecuteActionOnChildren(transf.Children, action);
                }
                else
                {
                    action(transf);
                }
            }
        }

        public static void ExecuteActionOnChildrenFrom(this List<FileTransmission> list, FileTransmission transfer, Action<FileTransmission> action)
        {
            foreach (var transf in list)
            {
                // Matched by reference with ==; once found, only its leaves get the action, and a
                // found node without children gets nothing. The break ends the scan of this level
                // only.
                if (transf == transfer)
                {
                    if (transf.Children != null && transf.Children.Count > 0)
                    {
                        ExecuteActionOnChildren(transf.Children, action);
                    }
                    break;
                }
                if (transf.Children != null && transf.Children.Count > 0)
                {
                    ExecuteActionOnChildrenFrom(transf.Children, transfer, action);
                }
            }
        }
    }
}
