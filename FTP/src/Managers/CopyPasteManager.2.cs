/*
 * Holds a selection of files and folders from a connector and, on paste, either moves it within
 * the same connector or queues transfers to another one. PrepareCopy and PrepareCut write the
 * selection to the system clipboard, as a file drop list for a local drive or as text paths
 * otherwise, and keep the elements and their connector in fields. DoPaste uses those fields when
 * _internal is set. Otherwise it rebuilds the source list from whatever file drop list the
 * clipboard holds. Every paste clears the clipboard and resets _internal, so the next paste needs
 * a new copy or cut or a new clipboard drop list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using FTP.Data;

namespace FTP.Managers
{
    public class CopyPasteManager
    {
        /// <summary>
        /// Connector that owns _sourceItems; DoPaste compares it by reference with the destination
        /// connector to choose between moving and transferring.
        /// </summary>
        Connector _sourceConn;
        List<FSElement> _sourceItems;
        /// <summary>
        /// Newline-joined paths of a non-local selection; left empty for a local one.
        /// </summary>
        string _listRemote;
        /// <summary>
        /// Set by PrepareCopy and PrepareCut and cleared by DoPaste; when true, DoPaste pastes
        /// _sourceItems instead of reading the clipboard.
        /// </summary>
        bool _internal;
        
        public CopyPasteManager()
        {
            _sourceItems = new List<FSElement>();
        }

        private void PrepareCopyOrCut(Connector sourceConnection, IList itemsToCopy, bool cut = false)
        {
            _sourceConn = sourceConnection;
            _listRemote = String.Empty;

            // Local paths go on as a file drop list; other paths go on as text with each path
            // followed by CRLF, so items "/a" and "/b" give "/a\r\n/b\r\n".
            if (_sourceConn is LocalDriveConnector)
            {
                var sc = new StringCollection();

                foreach (FSElement i in itemsToCopy)
                    sc.Add(i.FullPath);
                
                try
                {
                    Clipboard.SetFileDropList(sc);
                }
                catch (Exception)
                {
                    // If the clipboard write throws, the clipboard is cleared and the method
                    // returns before _sourceItems is replaced, so the earlier selection stays in
                    // place.
                    Clipboard.Clear();
                    return;
                }
            }
            else
            {
                String strList = String.Empty;
                foreach (FSElement i in itemsToCopy)
                    strList += i.FullPath + "\r\n";

                _listRemote = strList;
                try
                {
                    Clipboard.SetText(strList);
                }
                catch (Exception)
                {
                    Clipboard.Clear();
                    return;
                }
            }

            // The elements are stored only after the clipboard write has succeeded.
            _sourceItems.Clear();
            foreach (FSElement i in itemsToCopy)
                _sourceItems.Add(i);
        }

        public void PrepareCut(Connector sourceConnection, IList itemsToCopy)
        {
            _internal = true;
            PrepareCopyOrCut(sourceConnection, itemsToCopy, true);
        }

        public void PrepareCopy(Connector sourceConnection, IList itemsToCopy)
        {
            _internal = true;
            PrepareCopyOrCut(sourceConnection, itemsToCopy, false);
        }

        private void Transfer(Connector destConn, FSDirectory destFolder, FileTransmissionManager transmissionManager)
        {
            var transfersToAdd = new List<NewTransferData>();

            foreach (FSElement i in _sourceItems)
            {
                // Falls back to the local connector when no source connector was recorded.
                if (_sourceConn == null) _sourceConn = Protocol.Local.Connector;
                transfersToAdd.Add(new NewTransferData(_sourceConn, i, destConn, destFolder));
            }

            // All transfers are handed over in a single call.
            transmissionManager.AddTransfers(transfersToAdd);
        }

        private void Move(FSDirectory destFolder, bool checkDrive = false)
        {
            foreach (FSElement i in _sourceItems)
            {
                if (i is FSFolder)
                {
                    bool move = true;

                    // For local-to-local pastes, the flag passed as MoveDir's fourth argument
                    // becomes false when the two paths have different roots, e.g. C:\a pasted into
                    // D:\b.
                    if (checkDrive)
                    {
                        var sourceDir = new DirectoryInfo(i.FullPath);
                        var destDir = new DirectoryInfo(destFolder.FullPath);

                        if (sourceDir.Root.FullName != destDir.Root.FullName)
                            move = false;
                    }

                    _sourceConn.MoveDir(i as FSDirectory, destFolder, true, move, true);
                }
                else
                    _sourceConn.MoveFile(i as FSFile, destFolder, true, null, true);
            }
        }

        private void FillSourceFromClipBoard()
        {
            // Only paths that still exist as a file or a folder are kept, and the rest are
            // skipped; files also take their length as Size.
            StringCollection clipBoard = Clipboard.GetFileDropList();
            _sourceItems.Clear();
            foreach (string file in clipBoard)
            {
                if (File.Exists(file))
                {
                    var fi = new FileInfo(file);
                    var f = new FSFile(fi.Name, fi.FullName) {Size = fi.Length};

                    _sourceItems.Add(f);
                }
                else if (Directory.Exists(file))
                {
                    var di = new DirectoryInfo(file);
                    var f = new FSFolder(di.Name, di.FullName);

                    _sourceItems.Add(f);
                }
            }
        }

        public void DoPaste(Connector destConn, FSDirectory destFolder, FileTransmissionManager transmissionManager)
        {
            bool cRemoteSource = Clipboard.ContainsFileDropList();

            if (_internal)
            {
                // Same connector on both sides means a move within it; a different connector means
                // queued transfers.
                if (destConn == _sourceConn)
                {
                    bool checkDrive = false;

                    if (destConn is LocalDriveConnector && _sourceConn is LocalDriveConnector)
                        checkDrive = true;
                    
                    Move(destFolder, checkDrive);
                }
                else
                    Transfer(destConn, destFolder, transmissionManager);
            }

            // Runs only when no selection was prepared here and the clipboard holds a file drop
            // list. The source then counts as the local drive, and a local destination gets a move
            // without the drive check.
            if (!_internal & cRemoteSource)
            {
                _sourceConn = Protocol.Local.Connector;
                FillSourceFromClipBoard();

                if (destConn is LocalDriveConnector)
                    Move(destFolder, false);
                else
                    Transfer(destConn, destFolder, transmissionManager);
            }

            Clipboard.Clear();
            _internal = false;
        }
    }
}
