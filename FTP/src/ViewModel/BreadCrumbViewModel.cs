/*
 * Builds a breadcrumb view model for a file browser that works over a local drive connector or
 * remote connectors. SetDirectory copies the chain of folders from the top down to the chosen
 * directory, tells the connector to change its working directory, and then, on the main thread,
 * turns that chain into BreadCrumbItemViewModel items and raises change notifications. For a local
 * connector, a synthetic root holding Desktop, Documents, Computer, Network, the user profile and
 * the Desktop subfolders is put in front of the chain. GetSuggestions autocompletes a typed path
 * by listing the folder before its last separator through the connector. The IsCollapsed flag on
 * each item drives CollapsedItems and HasCollapsedItems.
 */
using FTP.Controls;
using FTP.Data;
using FTP.Shared;
using FTP.Shared.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace FTP.ViewModel
{
    public class BreadCrumbViewModel : ViewModelBase, WpfControls.Editors.ISuggestionProvider
    {
        #region Private variables

        ObservableCollection<BreadCrumbItemViewModel> _items;
        FSFolder _rootFolder;
        Connector _connector;
                
        bool _isLocal;
        bool _isTextInputMode;

        #endregion

        #region Public variables

        /// <summary>
        /// The setter raises no change notification; CreateBreadCrumb replaces _items directly and
        /// raises the notification itself.
        /// </summary>
        public ObservableCollection<BreadCrumbItemViewModel> NavigationFolders
        {
            get { return _items; }
            set { _items = value; }
        }

        public bool IsLocal
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }

        /// <summary>
        /// Shows the icon of the deepest crumb, or null when there are no crumbs; the DPI handler
        /// raises this property again so the binding can reload the icon.
        /// </summary>
        public ImageSource Icon { get { return NavigationFolders != null && NavigationFolders.Count > 0 ? NavigationFolders.Last().Icon : null; } }

        public bool HasCollapsedItems
        {
            // Enumerates the whole filtered sequence on each read.
            get { return CollapsedItems.Count() > 0; }
        }

        public IEnumerable<BreadCrumbItemViewModel> CollapsedItems
        {
            // Reversed, so the deepest collapsed crumb comes first.
            get { return NavigationFolders.Where(o => o.IsCollapsed).Reverse(); }
        }

        public bool IsTextInputMode
        {
            get { return _isTextInputMode; }
            set { _isTextInputMode = value; OnPropertyChanged("IsTextInputMode"); }
        }

        #endregion

        public BreadCrumbViewModel(Connector connector, ViewModelBase masterViewModel)
        {    
            MasterViewModel = masterViewModel;
            ((FTP.Controls.AeroWindow)Application.Current.MainWindow).DpiChanged += new EventHandler(BreadCrumbViewModel_DpiChanged);

            _connector = connector;
            // Only a local connector gets a synthetic root; for any other connector _rootFolder
            // stays null.
            _isLocal = (connector as LocalDriveConnector) != null;

            if (_isLocal)
            {
                LocalDriveConnector driveConnector = connector as LocalDriveConnector;

                FSFolder desktop = new FSFolder("Desktop", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                FSFolder documents = new FSFolder("Documents", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                FSFolder profile = CreateUserProfileFSFolder();

                // The synthetic root has an empty name and an empty path.
                FSFolder rootSpace = new FSFolder(string.Empty, string.Empty);
                rootSpace.AddChild(desktop);
                rootSpace.AddChild(documents);                
                rootSpace.AddChild(driveConnector.Computer);
                rootSpace.AddChild(driveConnector.Network);
                rootSpace.AddChild(profile);

                DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                // Desktop subfolders are read once, here, so folders created later are not added
                // to the root.
                foreach (DirectoryInfo diSub in di.GetDirectories())
                {
                    rootSpace.AddChild(new FSFolder(diSub.Name, diSub.FullName));
                }

                _rootFolder = rootSpace;
            }
        }

        private void BreadCrumbViewModel_DpiChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Icon");
        } 

        private FSFolder CreateUserProfileFSFolder()
        {
            return new FSFolder(Environment.UserName, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        }

        public void CollapseItem(BreadCrumbItemViewModel item)
        {
            // The collapsed list and its flag are derived from item state, so both are raised
            // after each change.
            item.IsCollapsed = true;

            OnPropertyChanged("CollapsedItems");
            OnPropertyChanged("HasCollapsedItems");
        }

        public void UncollapseItem(BreadCrumbItemViewModel item)
        {
            item.IsCollapsed = false;

            OnPropertyChanged("CollapsedItems");
            OnPropertyChanged("HasCollapsedItems");
        }

        public void SetDirectory(FSDirectory folder)
        {
            // The tree is built on the calling thread; only creating the view model items is
            // marshalled to the main thread.
            var newTree = CreateTree(folder);

            _connector.SetWorkingDirectory(folder, false, false);

            Tools.PerformOnMainThread(() =>
            {
                CreateBreadCrumb(newTree);
            });
        }

        private FSDirectory CreateBreadcrumbFSDirectoryItem(FSDirectory directory, int depth)
        {
            // Works on a copy so that replacing Childs below leaves the connector's directory
            // untouched.
            var breadCrumbDirectory = FSDirectory.CreateByCopy(directory);
                  
            var childs = directory.ChildsFolders;
            
            // Top-level calls pass 0, which becomes 1 and passes the check, so children are
            // copied; each child is then called with 1, which becomes 2, so grandchildren are not.
            // Each crumb therefore holds exactly one level of child folders.
            depth++;
            if (depth < 2 && childs.Count > 0)
            {
                var newChilds = new List<FSElement>();
                for (int i = 0; i < childs.Count; i++)
                {
                    var child = childs[i] as FSDirectory;
                    // A child is kept when hidden files are shown, or when it is not hidden.
                    if ((Properties.Settings.Default.ViewHiddenFiles == false) && (child.Hidden == false) || Properties.Settings.Default.ViewHiddenFiles)
                        newChilds.Add(CreateBreadcrumbFSDirectoryItem(child, depth));
                }
                breadCrumbDirectory.Childs = newChilds;
            }
            
            return breadCrumbDirectory;
        }

        private List<FSDirectory> CreateTree(FSDirectory folder)
        {
            var newTree = new List<FSDirectory>();

            var workingFolder = folder as FSDirectory;
            FSDirectory lastFolder = null;
            // Walks the Parent links upward, inserting at index 0 so that the list runs from the
            // top down to the requested folder.
            while (workingFolder != null)
            {
                newTree.Insert(0, CreateBreadcrumbFSDirectoryItem(workingFolder, 0));
                lastFolder = workingFolder;
                workingFolder = workingFolder.Parent;
            }

            if (_isLocal || 
               (_connector is FtpConnector) || 
               (_connector is SshConnector))
            {
                // If the Parent chain stopped short of the synthetic root, the connector is asked
                // for further parents until it returns null, and each one is prepended. For
                // non-local connectors _rootFolder is null, so this runs whenever lastFolder is
                // set.
                if (lastFolder != _rootFolder)
                {
                    if (lastFolder != null)
                    {
                        FSDirectory parentFolder = lastFolder;
                        do
                        {
                            parentFolder = _connector.RetrieveParent(parentFolder, true);
                            if (parentFolder != null)
                            {
                                newTree.Insert(0, CreateBreadcrumbFSDirectoryItem(parentFolder, 0));
                            }
                        } while (parentFolder != null);                    
                    }

                    // The local synthetic root is inserted as is, without a copy, and becomes the
                    // first crumb.
                    if (_isLocal)
                        newTree.Insert(0, _rootFolder);
                }
            }
                        
            return newTree;
        }

        private bool ArePathsEqual(string path1, string path2, string pathSeparator)
        {
            // Empty entries are dropped, so "/a/b/" and "a/b" compare equal with separator "/".
            // Segments are compared with string.Equals, which is case-sensitive, so "/A" and "/a"
            // differ.
            var elems1 = path1.Split(new string[] { pathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            var elems2 = path2.Split(new string[] { pathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (elems1.Count() != elems2.Count())
                return false;

            for (int i = 0; i < elems1.Count(); i++)
            {
                if (!elems1[i].Equals(elems2[i]))
                    return false;
            }
            return true;
        }

        private ObservableCollection<BreadCrumbItemViewModel> CreateFromFSDirectoryTree(List<FSDirectory> tree)
        {
            var newItems = new ObservableCollection<BreadCrumbItemViewModel>();
            foreach (var item in tree)
            {
                var viewModelItem = new BreadCrumbItemViewModel(item, this, 0, false);
                newItems.Add(viewModelItem);
            }
            return newItems;
        }

        private void CreateBreadCrumb(List<FSDirectory> tree)
        {
            _items = CreateFromFSDirectoryTree(tree);

            // The last crumb is skipped because each crumb is matched against the next one, and
            // the last has no next.
            for (int i = 0; i < _items.Count - 1; i++)
            {
                if (_items[i].ChildFolders != null)
                {
                    if (_items[i].ChildFolders.Count > 0)
                    {
                        for (int j = 0; j < _items[i].ChildFolders.Count; j++)
                        {
                            // Marks the child folder whose path matches the next crumb in the
                            // path.
                            if (ArePathsEqual(_items[i + 1].Item.FullPath, _items[i].ChildFolders[j].Item.FullPath, _connector.PathSeparator))
                                _items[i].ChildFolders[j].IsParentFolder = true;
                        }
                    }
                }
                else
                {
                    // A crumb with no child list gets a single placeholder item flagged IsFake.
                    _items[i].ChildFolders = new ObservableCollection<BreadCrumbItemViewModel>();
                    _items[i].ChildFolders.Add(new BreadCrumbItemViewModel() { IsFake = true });
                }
            }
            // The first crumb is flagged as root: the synthetic root for local browsing, otherwise
            // the topmost parent found.
            _items[0].IsRoot = true;

            OnPropertyChanged("NavigationFolders");
            OnPropertyChanged("Icon");
        }

        public Connector GetConnector()
        {
            return _connector;
        }

        public string GetCurrentPath()
        {
            // The current path is the full path of the deepest crumb.
            return NavigationFolders.Last().Item.FullPath;
        }

        public IEnumerable GetSuggestions(string filter)
        {
            try
            {
                // Suggestions are offered only once the filter contains a separator; the text
                // after the last separator is the partial name to match.
                int lastSeparatorIndex = filter.LastIndexOf(_connector.PathSeparator);
                if (lastSeparatorIndex >= 0)
                {
                    FSDirectory folder = null;
                    // A separator at index 0, as in "/ho", means listing the root "/".
                    if (lastSeparatorIndex == 0)
                    {
                        folder = new FSFolder("", "/");
                    }
                    else
                    {
                        var folderName = filter.Left(lastSeparatorIndex);
                        // The length passed to Right counts the characters after folderName's last
                        // separator; for "/home" with separator "/" it is 5 - 0 - 1 = 4.
                        var elementName = folderName.Right(folderName.Length - folderName.LastIndexOf(_connector.PathSeparator) - 1);
                        
                        // On a local connector, "\" maps to the Network node. A UNC path such as
                        // "\\server" splits into one part and becomes a computer, "\\server\share"
                        // has two parts and becomes a share, and anything deeper becomes a folder.
                        if (folderName.Equals("\\") && GetConnector() is LocalDriveConnector)
                        {
                            folder = (GetConnector() as LocalDriveConnector).Network;
                        }
                        else if (folderName.StartsWith("\\\\") && GetConnector() is LocalDriveConnector)
                        {
                            var pathParts = folderName.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                            if (pathParts.Count() == 1)
                                folder = new FSComputer(elementName, folderName);
                            else if (pathParts.Count() == 2)
                                folder = new FSShare(elementName, folderName);
                            else
                                folder = new FSFolder(elementName, folderName);
                        }
                        else
                        {
                            folder = new FSFolder(elementName, folderName);
                        }
                    }

                    // Children are filled into the freshly built folder object, which exists only
                    // for this lookup.
                    GetConnector().RetrieveChilds(folder, false, false);

                    var suggestions = new List<string>();
                    foreach (var item in folder.ChildsFolders)
                    {
                        // Both sides are lowercased and stripped of diacritics, so matching
                        // ignores case and accents, while each suggestion keeps the child's
                        // original FullPath.
                        var childPath = item.FullPath.RemoveDiacritics(false).ToLower();
                        var searchString = filter.RemoveDiacritics(false).ToLower();
                        if (childPath.StartsWith(searchString))
                            suggestions.Add(item.FullPath);
                    }
                    return suggestions;
                }
                // Returns null when the filter has no separator.
                return null;
            }
            catch (Exception)
            {
                // Any failure, such as an unreachable path, yields null rather than an error.
                return null;
            }
        }
    }
}
