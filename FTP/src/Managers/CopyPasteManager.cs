/*
 * Keeps one pending copy or cut of file-system elements and replays it on paste, either as a move
 * inside the source connector or as queued transfers. PrepareCopy and PrepareCut mark the
 * operation internal, record the source connector and the items, and mirror the paths to the
 * system clipboard. DoPaste reads that state later: an internal operation uses the stored items,
 * while a file drop list put on the clipboard from outside is first turned into local elements.
 * Every paste clears the clipboard and the internal flag, so a prepare must run again before the
 * next internal paste.
 */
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
        #region Private Fields

        /// <summary>
        /// Connector the items came from; DoPaste compares it with the destination to choose
        /// between a move and a transfer, and an external file drop replaces it with the local
        /// connector.
        /// </summary>
        Connector _sourceConn;

        List<FSElement> _sourceItems;

        /// <summary>
        /// Text of the last remote copy as written to the clipboard; it is reset on every prepare,
        /// so a local copy leaves it empty.
        /// </summary>
        string _listRemote;

        /// <summary>
        /// True between a successful prepare and the next paste; it makes DoPaste use _sourceItems
        /// instead of reading the clipboard.
        /// </summary>
        bool _internal;
        /// <summary>
        /// Set only through PrepareCut; a cut is moved only when it is pasted on the same connector
        /// it came from.
        /// </summary>
        bool _cut;

        #endregion


        #region Constructor

        public CopyPasteManager()
        {
            _sourceItems = new List<FSElement>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Local items go to the clipboard as a file drop list and remote ones as text. The
        /// clipboard is written before _sourceItems is replaced; when writing fails the clipboard is
        /// cleared and nothing is left to paste.
        /// </summary>
        private void PrepareCopyOrCut(Connector sourceConnection, IList itemsToCopy, bool cut = false)
        {
            _sourceConn = sourceConnection;
            _cut = cut;

            _listRemote = string.Empty;

            if (_sourceConn is LocalDriveConnector)
            {
                var lFiles = new StringCollection();

                // The foreach casts each entry, so an entry that is not an FSElement throws here,
                // before the clipboard is touched.
                foreach (FSElement item in itemsToCopy)
                {
                    lFiles.Add(item.FullPath);
                }
                
                try
                {
                    Clipboard.SetFileDropList(lFiles);
                }
                catch
                {
                    Clipboard.Clear();
                    _internal = false;
                    return;
                }

            }
            else
            {
                var listRemote = string.Empty;
                foreach (FSElement item in itemsToCopy)
                {
                    // Every path is followed by CRLF. Example: items /a and /b give the text /a,
                    // CRLF, /b, CRLF, with a trailing line break.
                    listRemote += item.FullPath + "\r\n";
                }

                _listRemote = listRemote;

                try
                {
                    Clipboard.SetText(listRemote);
                }
                catch
                {
                    Clipboard.Clear();
                    _internal = false;
                    return;
                }

            }

            // Reached only after the clipboard write succeeded; the list object is cleared and
            // refilled, never replaced.
            _sourceItems.Clear();

            foreach (var item in itemsToCopy)
            {
                _sourceItems.Add((FSElement)item);
            }
        }


        public void PrepareCut(Connector sourceConnection, IList itemsToCopy)
        {
            _internal = true;

            PrepareCopyOrCut(sourceConnection, itemsToCopy, true);
        }

        public void PrepareCopy(Connector sourceConnection, IList itemsToCopy)
        {
            _internal = true;

            PrepareCopyOrCut(sourceConnection, itemsToCopy);
        }

        private void Transfer(Connector destConn, FSDirectory destFolder, FileTransmissionManager transmissionManager)
        {
            var lTransfers = new List<NewTransferData>();

            foreach (FSElement element in _sourceItems)
            {
                // A missing source connector falls back to the local one; the check sits in the
                // loop, so it only runs when there is at least one item.
                if (_sourceConn == null)
                {
                    _sourceConn = Protocol.Local.Connector;
                }

                lTransfers.Add(new NewTransferData(_sourceConn, element, destConn,
                                                  destFolder));
            }

            // All transfers are handed over in one call; with no stored items an empty list is
            // passed.
            transmissionManager.AddTransfers(lTransfers);
        }

        private void Move(FSDirectory destFolder, bool checkDrive = false)
        {
            foreach (FSElement element in _sourceItems)
            {
                if (element is FSFolder)
                {
                    var lSameDrive = true;
                    // Only local pastes ask for the drive check; otherwise lSameDrive stays true.
                    // Example: C:\a moved into D:\b has roots C:\ and D:\, so lSameDrive becomes
                    // false.
                    if (checkDrive)
                    {
                        DirectoryInfo lInfo = new DirectoryInfo(element.FullPath);
                        DirectoryInfo lInfo2 = new DirectoryInfo(destFolder.FullPath);
                        if (lInfo.Root.FullName != lInfo2.Root.FullName)
                        {
                            lSameDrive = false;
                        }
                    }

                    _sourceConn.MoveDir(element as FSDirectory, destFolder, true, lSameDrive, true);
                }
                else
                {
                    _sourceConn.MoveFile(element as FSFile, destFolder, true, null, true);
                }
            }
        }

        private void FillSourceFromClipBoard()
        {
            // The drop list may come from this class or from another program.
            var lColl = Clipboard.GetFileDropList();

            _sourceItems.Clear();

            // Paths that are neither an existing file nor an existing directory are skipped, so
            // entries deleted since the copy drop out.
            foreach (string file in lColl)
            {
                if (File.Exists(file))
                {
                    var lInfo = new FileInfo(file);

                    var lElem = new FSFile(lInfo.Name, lInfo.FullName);
                    lElem.Size = lInfo.Length;
                    _sourceItems.Add(lElem);
                }
                else if (Directory.Exists(file))
                {
                    var lInfo = new DirectoryInfo(file);
                    _sourceItems.Add(new FSFolder(lInfo.Name, lInfo.FullName));
                }
            }

        }
        #endregion

        #region Paste stuff

        /// <summary>
        /// Cut items are moved within their connector; copied items, and cut items pasted on another
        /// connector, are transferred. Either way the clipboard is cleared and _internal reset, so
        /// one copy serves a single paste.
        /// </summary>
        public void DoPaste(Connector destConn, FSDirectory destFolder, FileTransmissionManager transmissionManager)
        {
            // Read before any work, because every paste ends by clearing the clipboard.
            var pasteFileType = Clipboard.ContainsFileDropList();

            if (_internal)
            {
                // A cut is moved only when pasted on the same connector; any copy, and a cut
                // pasted on another connector, becomes a transfer. Move is told to compare drive
                // roots only when that connector is local.
                if (destConn == _sourceConn && _cut)
                {
                    var lSameDrive = false;
                    if (destConn is LocalDriveConnector && _sourceConn is LocalDriveConnector)
                    {
                        lSameDrive = true;
                    }

                    Move(destFolder, lSameDrive);
                }
                else
                {
                    Transfer(destConn, destFolder, transmissionManager);
                }
            }

            // _internal is unchanged since the branch above, so this runs only when no internal
            // copy is pending; clipboard text from outside is ignored and only a file drop list is
            // pasted.
            if (!_internal)
            {
                if (pasteFileType)
                {
                    _sourceConn = Protocol.Local.Connector;

                    FillSourceFromClipBoard();

                    Transfer(destConn, destFolder, transmissionManager);
                }
            }


            Clipboard.Clear();
            _internal = false;
        }

        #endregion
    }
}
