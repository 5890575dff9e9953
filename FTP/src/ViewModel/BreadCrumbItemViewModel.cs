using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FTP.Data;
using FTP.Shared.Icons;
using FTP.Resources.Local;
using FTP.Shared;

namespace FTP.ViewModel
{
	[System.Diagnostics.DebuggerDisplay("BreadCrumbItemViewModel: {Item.FullPath}")]
	public class BreadCrumbItemViewModel : ViewModelBase
    {
        #region Dependency properties

        #region Icon

        private ImageSource _icon;

        public ImageSource Icon
        {
            get 
            {
                if (IsRoot)
                {
                    // Repeats the IsRoot check; throws if the master view models are not of the
                    // cast types, since the "as" results are dereferenced.
                    if (_isRoot && !(((this.MasterViewModel as BreadCrumbViewModel).MasterViewModel as FileBrowserViewModel).Connector is Data.LocalDriveConnector))
                    {
                        // Frame indexes assume the icon file's frame order; a file with fewer
                        // frames throws here.
                        IconBitmapDecoder _decoder = new IconBitmapDecoder(
                                 new Uri("pack://application:,,/Resources/Icons/earth.ico", UriKind.RelativeOrAbsolute),
                                 BitmapCreateOptions.None, BitmapCacheOption.None);

                        if (Tools.RenderScale > 1)
                        {
                            _icon = _decoder.Frames[0];
                        }
                        else
                        {
                            _icon = _decoder.Frames[6];
                        }
                    }
                    else
                    {
                        // A local root shows the icon of the user profile folder.
                        FSFolder folder = new FSFolder(String.Empty, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                        int index = IconReader.Instance.GetIconIndex(folder, IconSize.Small);
                        _icon = IconReader.Instance.LoadIconIndex(folder, IconSize.Small, index);
                    }
                }
                else if (!IsFake)
                {
                    // Bucket and container folders get the box icon instead of the shell folder
                    // icon.
                    if (_item is FSFolder && ((_item as FSFolder).IsBucket || (_item as FSFolder).IsContainer))
                    {
                        IconBitmapDecoder _decoder = new IconBitmapDecoder(
                            new Uri("pack://application:,,/Resources/Icons/box.ico", UriKind.RelativeOrAbsolute),
                            BitmapCreateOptions.None, BitmapCacheOption.None);

                        if (Tools.RenderScale > 1)
                        {
                            _icon = _decoder.Frames[5];
                        }
                        else
                        {
                            _icon = _decoder.Frames[7];
                        }
                    }
                    else
                    {
                        // Scales above 1 use the medium icon so it stays sharp on high-DPI
                        // screens.
                        if (Tools.RenderScale > 1)
                        {
                            var index = IconReader.Instance.GetIconIndex(_item, IconSize.Medium);
                            _icon = IconReader.Instance.LoadIconIndex(_item, IconSize.Medium, index);
                        }
                        else
                        {
                            var index = IconReader.Instance.GetIconIndex(_item, IconSize.Small);
                            _icon = IconReader.Instance.LoadIconIndex(_item, IconSize.Small, index);
                        }
                    }
                }
                else
                {
                    if (Tools.RenderScale > 1)
                    {
                        // A fake item has no real folder, so the icon of a "/" folder is used.
                        FSFolder folder = new FSFolder(System.String.Empty, "/");
                        int index = IconReader.Instance.GetIconIndex(folder, IconSize.Medium);
                        _icon = IconReader.Instance.LoadIconIndex(folder, IconSize.Medium, index);
                    }
                    else
                    {
                        FSFolder folder = new FSFolder(System.String.Empty, "/");
                        int index = IconReader.Instance.GetIconIndex(folder, IconSize.Small);
                        _icon = IconReader.Instance.LoadIconIndex(folder, IconSize.Small, index);
                    }
                }

                // The icon is rebuilt on every read; _icon only holds the last result.
                return _icon;
            }
        }

        #endregion

        private FSDirectory _item;

        public FSDirectory Item
        {
            get { return _item; }
            set 
            {
                _item = value;
                base.OnPropertyChanged("Item");
            }
        }

        private ObservableCollection<BreadCrumbItemViewModel> _childFolders;

        public ObservableCollection<BreadCrumbItemViewModel> ChildFolders
        {
            get 
            { 
                return _childFolders;  
            }
            set 
            { 
                _childFolders = value;
                base.OnPropertyChanged("ChildFolders");
            }
        }

        private bool _isParentFolder; 

        public bool IsParentFolder
        {
            get
            {
                return _isParentFolder;
            }
            set
            {
                _isParentFolder = value;
                base.OnPropertyChanged("IsParentFolder");
            }
        }

        private bool _isRoot;

        public bool IsRoot
        {
            get
            {
                return _isRoot;
            }
            set
            {
                _isRoot = value;
                base.OnPropertyChanged("IsRoot");
            }
        }

        private bool _isCollapsed;

        public bool IsCollapsed
        {
            get
            {
                return _isCollapsed;
            }
            set
            {
                if (_isCollapsed != value)
                {
                    _isCollapsed = value;
                    base.OnPropertyChanged("IsCollapsed");
                }
            }
        }

        #endregion

        #region Other properties

        private object _lock = new object();

        public string ItemName
        {
            get 
            {
                if (!IsFake)
                {
                    // Throws if the item was never set, as with the parameterless constructor.
                    return _item.Name;
                }
                else
                {
                    // Fake items stand for a failed listing and show an error text instead of a
                    // name.
                    return Strings.breadcrumb_errorListingFiles;
                }
            }
        }

        public bool IsFake { get; set; }

        public double VisualWidth { get; set; }

        #endregion

        public BreadCrumbItemViewModel(FSDirectory item, BreadCrumbViewModel masterViewModel, int depth = 0, bool isRoot = false)
        {
            _item = item;

            this.MasterViewModel = masterViewModel;

            // fetch sub-trees
            var neighbourFolders = item.ChildsFolders;
            // Depth counts levels from the first item: children are built at depth 1 but not their
            // own children, so only one level is loaded.
            depth++;
            if (depth < 2 && neighbourFolders.Count > 0)
            {
                var projectedNeighbours = new System.Collections.Generic.List<BreadCrumbItemViewModel>();
                for (int i = 0; i < neighbourFolders.Count; i++)
                {
                    var neighbourFolder = (neighbourFolders[i] as FSDirectory);
                    
                    // Hidden folders are listed only when ViewHiddenFiles is on.
                    if (!Properties.Settings.Default.ViewHiddenFiles && 
                        !neighbourFolder.Hidden)
                    {
                        // Children get the default isRoot of false.
                        projectedNeighbours.Add(new BreadCrumbItemViewModel(neighbourFolder, masterViewModel, depth));
                    }
                    else if (Properties.Settings.Default.ViewHiddenFiles)
                    {
                        projectedNeighbours.Add(new BreadCrumbItemViewModel(neighbourFolder, masterViewModel, depth));
                    }
                }

                // sort list
                lock (_lock)
                {
                    // Sorts by culture-aware name comparison; null names sort first.
                    projectedNeighbours.Sort((bc1, bc2) =>
                        {
                            return System.String.Compare(bc1.Item.Name, bc2.Item.Name);
                        });
                }

                // ChildFolders stays null when there are no children or the depth limit is
                // reached.
                ChildFolders = new ObservableCollection<BreadCrumbItemViewModel>(projectedNeighbours);
            }

            _isParentFolder = false;
            _isRoot = isRoot;

            // Set through the property so a change raises IsCollapsed.
            IsCollapsed = false;
        }

        public BreadCrumbItemViewModel()
        {
        }
    }
}
