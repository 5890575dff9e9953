/*
 * Wraps one file-system element (file, folder, drive, share, network computer, bucket or
 * container) for WPF binding. It exposes the element's name, type text, size, dates,
 * owner/group/all read/write/execute flags and icons at several sizes, each with change notices.
 * Icons are built lazily per size: a generic frame from an embedded .ico is returned at once, then
 * a specific icon is looked up off the UI thread through IconReader, stored on the main thread and
 * announced. The per-size caches and one icon decoder are shared state that ClearIcon empties on
 * renames and DPI changes, and OnDispose must run to drop the message subscription made in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FTP.Resources.Local;
using FTP.Shared;
using System.Windows.Media;
using SybeTra.Mvvm.Messenger;
using FTP.Messages;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using FTP.Shared.Icons;
using System.Windows;
using FTP.Controls;
using FTP.Data;

namespace FTP.ViewModel
{
    public class ElementViewModel : ViewModelBase
    {
        #region membres

        /// <summary>
        /// The wrapped element; nearly every property reads or writes through it, so properties
        /// assume it is not null.
        /// </summary>
        private FSElement _element;
        private bool _isRenaming;
        private bool _viewProperties;
        private bool _isSelected;
        private bool _stretch;
        private bool _isOver;

        private string _rename;
        private string _name;

        /// <summary>
        /// Shared by all icon sizes and set at most once. The constructor sets it for remote roots,
        /// containers and buckets, otherwise GetGenericIcon sets it lazily, and ClearIcon never
        /// resets it.
        /// </summary>
        private IconBitmapDecoder _bitmapDecoder;
        /// <summary>
        /// Created only for FSDirectory elements and null otherwise; OnDispose walks it to dispose
        /// the children.
        /// </summary>
        private List<ElementViewModel> _childs;

        private ImageSource _icon;
        private ImageSource _smallIcon;
        /// <summary>
        /// Per-size caches where null means not built yet; a getter fills its cache with a
        /// placeholder before any async result replaces it.
        /// </summary>
        private ImageSource _mediumIcon;
        private ImageSource _largeIcon;
        private ImageSource _extraLargeIcon;

        #endregion membres

        #region contructeur

        /// <summary>
        /// When element is null nothing is assigned and no message or DPI handler is registered.
        /// </summary>
        public ElementViewModel(FSElement element, ViewModelBase masterViewModel)
        {
            if (element != null)
            {
                _element = element;
                MasterViewModel = masterViewModel;
                Name = _element.Name;
                Rename = _element.Name;

                _viewProperties = false;
                _stretch = true;
                IsOver = false;

                if (_element is FSDirectory)
                    _childs = new List<ElementViewModel>();

                // Remote roots (the browser's connector is not a LocalDriveConnector) get the
                // earth icon set, and containers or buckets the box set. GetGenericIcon keeps an
                // existing decoder, so this choice also decides which .ico the generic icons of
                // that element come from.
                if(IsRoot && MasterViewModel is FileBrowserViewModel && !((MasterViewModel as FileBrowserViewModel).Connector is LocalDriveConnector))
                    _bitmapDecoder = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/Icons/earth.ico"), BitmapCreateOptions.None, BitmapCacheOption.None);
                else if (IsContainer || IsBucket)
                    _bitmapDecoder = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/Icons/box.ico"), BitmapCreateOptions.None, BitmapCacheOption.None);

                // The message subscription keeps this instance referenced until OnDispose removes it.
                // The main window holds the DpiChanged handler weakly, as element view models are
                // dropped without being disposed while browsing.
                MessageAggregator.Default.Subscribe<LocalFormatChangedMessage>(this, OnLocalChanged);
                WeakEventManager<DpiAwareWindow, EventArgs>.AddHandler(Application.Current.MainWindow as DpiAwareWindow, "DpiChanged", ElementViewModel_DpiChanged);
            }
        }

        #endregion constructeur

        #region propriétés

        public bool IsOver
        {
            get
            {
                return _isOver;
            }
            set
            {
                _isOver = value;
                OnPropertyChanged("IsOver");
            }
        }

        public FSElement Element
        {
            get
            {
                return _element;
            }
        }

        public List<ElementViewModel> Childs
        {
            get
            {
                return _childs;
            }
            set
            {
                _childs = value;
            }
        }

        /// <summary>
        /// With a file browser master whose connector has a RootPwd, the element is root when its
        /// FullPath equals that path, even if it has a parent. For example, with RootPwd /home/user
        /// the folder /home/user counts as root. With no RootPwd or another kind of master, root
        /// means having no parent.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                if (MasterViewModel is FileBrowserViewModel)
                {
                    FileBrowserViewModel fbvm = MasterViewModel as FileBrowserViewModel;

                    if (fbvm.Connector.RootPwd != null)
                    {
                        return fbvm.Connector.RootPwd.FullPath == Element.FullPath;
                    }
                }

                return Element.Parent == null;
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuit casts to FSFolder only after IsFolder has confirmed the
        /// type, so non-folders return false without an invalid cast.
        /// </summary>
        public bool IsContainer
        {
            get
            {
                return IsFolder && ((FSFolder)_element).IsContainer;
            }
        }

        public bool IsBucket
        {
            get
            {
                return IsFolder && ((FSFolder)_element).IsBucket;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value == _isSelected) return;

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Entering rename mode copies the current Name into Rename so editing starts from it;
        /// leaving rename mode touches neither Rename nor Name.
        /// </summary>
        public bool IsRenaming
        {
            get
            {
                return _isRenaming;
            }
            set
            {
                if (value == _isRenaming) return;

                _isRenaming = value;

                if(_isRenaming)
                    Rename = Name;

                OnPropertyChanged("IsRenaming");
            }
        }

        public bool IsCompressed
        {
            get
            {
                return _element.IsCompressed;
            }
        }

        public bool IsEncrypted
        {
            get
            {
                return _element.IsEncrypted;
            }
        }

        public bool Stretch
        {
            get
            {
                return _stretch;
            }
            set
            {
                if (value == _stretch) return;

                _stretch = value;
                OnPropertyChanged("Stretch");
            }
        }

        public bool ViewProperties
        {
            get
            {
                return _viewProperties;
            }
            set
            {
                if (value == _viewProperties) return;

                _viewProperties = value;
                OnPropertyChanged("ViewProperties");
            }
        }

        public bool IsDrive
        {
            get
            {
                return _element is FSDrive;
            }
        }

        public bool IsNetworkComputer
        {
            get
            {
                return _element is FSComputer;
            }
        }

        public bool IsShare
        {
            get
            {
                return _element is FSShare;
            }
        }

        /// <summary>
        /// Only drives can report not ready; every other element is treated as ready.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return IsDrive ? ((FSDrive)_element).IsReady : true;
            }
        }

        public bool IsFolder
        {
            get
            {
                return _element is FSFolder;
            }
        }

        public bool IsHidden
        {
            get
            {
                return _element.Hidden;
            }
        }

        public string Rename
        {
            get
            {
                return _rename;
            }
            set
            {
                if (value == _rename) return;

                _rename = value;
                OnPropertyChanged("Rename");
            }
        }

        /// <summary>
        /// Bucket and container are tested before drive and folder because both require IsFolder;
        /// testing IsFolder first would label them with the generic directory type.
        /// </summary>
        public string FileType
        {
            get
            {
                if (IsBucket)
                    return "Bucket";
                if (IsContainer)
                    return "Container";
                if (IsDrive)
                    return Tools.GetDriveType(((FSDrive)Element).DriveType);
                if (IsFolder)
                    return RegHelper.GetDirectoryType();
                if (IsNetworkComputer)
                    return Tools.GetNetworkComputerType();
                if (IsShare)
                    return Tools.GetShareType();

                // Drops the first character whenever the extension contains a dot, expecting a
                // leading one: ".txt" becomes "txt". The registry lookup below still receives the
                // original ".txt".
                string extension = _element.Extension;
                if (extension != null && extension.IndexOf(".") != -1)
                    extension = extension.Substring(1);

                string fileType = RegHelper.GetFileType(_element.Extension);

                // When the lookup yields null or empty, the label is built from the upper-cased
                // extension, for example "TXT" in the fileBrowser_extensionFileType format. A null
                // extension keeps whatever the lookup returned.
                if (extension != null)
                {
                    if (fileType == null || fileType == string.Empty)
                    {
                        fileType = string.Format(Strings.fileBrowser_extensionFileType, extension.ToUpper());
                    }
                }

                // An empty extension, including "." after stripping, overrides any lookup result
                // with the no-type text.
                if (extension == string.Empty)
                {
                    fileType = Strings.fileBrowser_noFileType;
                }

                return fileType;
            }
        }

        /// <summary>
        /// While renaming or viewing properties, a name change also raises FileType and empties the
        /// icon caches so they are rebuilt on the next read. Outside those modes only Name is
        /// announced.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value == _name) return;

                _name = value;

                if (IsRenaming || ViewProperties)
                {
                    OnPropertyChanged("FileType");

                    ClearIcon();
                }

                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The setter writes straight into the wrapped element, so the element's own size changes
        /// too.
        /// </summary>
        public long Size
        {
            get
            {
                return _element.Size;
            }
            set
            {
                if (value == _element.Size) return;

                _element.Size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// DateTime.MinValue means no date and is shown empty. Otherwise "g" gives the current
        /// culture's short date plus short time, which is why OnLocalChanged raises this property
        /// again.
        /// </summary>
        public string DisplayModificationDate
        {
            get
            {
                if (_element.ModificationDate == DateTime.MinValue)
                    return string.Empty;

                return _element.ModificationDate.ToString("g");
            }
        }

        public DateTime CreationDate
        {
            get
            {
                return _element.CreationDate;
            }
        }

        public DateTime ModificationDate
        {
            get
            {
                return _element.ModificationDate;
            }
        }

        /// <summary>
        /// The type line always appears. Size and creation-date lines are added only when size is
        /// above zero and the date is not MinValue, each preceded by a line break so the text never
        /// ends with one. A folder of size 0 with no creation date yields just the type line.
        /// </summary>
        public string ToolTip
        {
            get
            {
                StringBuilder str = new StringBuilder();

                str.Append(string.Format(Strings.toolTip_type, FileType));

                if (Size > 0)
                {
                    str.AppendLine();
                    str.Append(string.Format(Strings.toolTip_size, Tools.FormatFileSize(Size)));
                }

                if (CreationDate != DateTime.MinValue)
                {
                    str.AppendLine();
                    str.Append(string.Format(Strings.toolTip_dateCreated, _element.CreationDate.ToString("g")));
                }

                return str.ToString();
            }
        }

        /// <summary>
        /// Plain stored value with a change notice; the size-specific icon getters and ClearIcon
        /// also raise notices under the name Icon to prompt rebinding.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                if (value == _icon) return;

                _icon = value;
                OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// No stretching when the OS major version is below 6, uniform scaling otherwise.
        /// </summary>
        public Stretch IconStretch
        {
            get
            {
                return Environment.OSVersion.Version.Major < 6 ? System.Windows.Media.Stretch.None : System.Windows.Media.Stretch.Uniform;
            }
        }

        /// <summary>
        /// Uses the medium icon on OS major versions below 6 and the extra-large one otherwise;
        /// reading it starts that size's lazy load.
        /// </summary>
        public ImageSource DragAndDropIcon
        {
            get
            {
                return Environment.OSVersion.Version.Major < 6 ? MediumIcon : ExtraLargeIcon;
            }
        }

        /// <summary>
        /// Builds the icon only on the first read after creation or ClearIcon. Containers and
        /// buckets take a box-decoder frame whose index depends on whether RenderScale exceeds 1.0.
        /// Other elements get a generic icon at once plus a background lookup that later replaces
        /// the cache; above scale 1.0 the medium size is requested instead of the small one.
        /// </summary>
        public ImageSource SmallIcon
        {
            get
            {
                if (_smallIcon == null)
                {
                    if (IsContainer || IsBucket)
                    {
                        //palette petit container
                        if (Tools.RenderScale > 1.0)
                            _smallIcon = _bitmapDecoder.Frames[5];
                        else
                            _smallIcon = _bitmapDecoder.Frames[7];
                    }
                    else
                    {
                        if (Tools.RenderScale > 1.0)
                        {
                            _smallIcon = GetGenericIcon(IconSize.Medium);

                            // The callback runs on the main thread and only swaps the cache. The
                            // getter has already returned the placeholder, so the specific icon
                            // shows only after the Icon notice prompts a new read.
                            GetSpecificIconAsync(IconSize.Medium, img =>
                            {
                                _smallIcon = img;
                            });
                        }
                        else
                        {
                            _smallIcon = GetGenericIcon(IconSize.Small);

                            // Below scale 1.0 the lookup runs through StartSTATask with
                            // GetSpecificSmallIcon, whose string result is not used here.
                            Tools.StartSTATask<string>(new Func<string>(GetSpecificSmallIcon));
                        }
                    }
                }

                // Assigned on every read, but Stretch raises a notice only when its value actually
                // changes.
                Stretch = true;

                return _smallIcon;
            }
        }

        /// <summary>
        /// Same lazy pattern as SmallIcon. Containers and buckets use frame 0 above scale 1.0 and
        /// frame 4 otherwise; other elements get a placeholder plus an async medium lookup.
        /// </summary>
        public ImageSource MediumIcon
        {
            get
            {
                if (_mediumIcon == null)
                {
                    if (IsContainer || IsBucket)
                    {
                        //palette grand container
                        if (Tools.RenderScale > 1.0)
                            _mediumIcon = _bitmapDecoder.Frames[0];
                        else
                            _mediumIcon = _bitmapDecoder.Frames[4];
                    }
                    else
                    {
                        _mediumIcon = GetGenericIcon(IconSize.Medium);

                        GetSpecificIconAsync(IconSize.Medium, img =>
                        {
                            _mediumIcon = img;
                        });
                    }
                }

                return _mediumIcon;
            }
        }

        /// <summary>
        /// Non-container elements try a thumbnail first when IconReader says the element can have
        /// one. A loaded thumbnail replaces the placeholder and raises Icon at once, while a null
        /// thumbnail falls back to the async Large lookup. The placeholder uses the ExtraLarge
        /// generic frame.
        /// </summary>
        public ImageSource LargeIcon
        {
            get
            {
                if (_largeIcon == null)
                {
                    if (IsContainer || IsBucket)
                    {
                        _largeIcon = _bitmapDecoder.Frames[0];
                    }
                    else
                    {
                        _largeIcon = GetGenericIcon(IconSize.ExtraLarge);

                        if (IconReader.Instance.CanHaveThumbnail(Element))
                        {
                            _largeIcon = IconReader.Instance.LoadThumbnail(Element);

                            if (_largeIcon == null)
                            {
                                GetSpecificIconAsync(IconSize.Large, img =>
                                {
                                    _largeIcon = img;
                                });
                            }
                            else
                            {
                                OnPropertyChanged("Icon");
                            }
                        }
                        else
                        {
                            GetSpecificIconAsync(IconSize.Large, img =>
                            {
                                _largeIcon = img;
                            });
                        }
                    }
                }

                return _largeIcon;
            }
        }

        /// <summary>
        /// Same thumbnail-first path as LargeIcon, but a loaded thumbnail raises ExtraLargeIcon.
        /// For this size GetSpecificIconAsync writes _extraLargeIcon itself, so the callback passed
        /// here is not invoked.
        /// </summary>
        public ImageSource ExtraLargeIcon
        {
            get
            {
                if (_extraLargeIcon == null)
                {
                    if (IsContainer || IsBucket)
                    {
                        _extraLargeIcon = _bitmapDecoder.Frames[0];
                    }
                    else
                    {
                        _extraLargeIcon = GetGenericIcon(IconSize.ExtraLarge);

                        if (IconReader.Instance.CanHaveThumbnail(Element))
                        {
                            _extraLargeIcon = IconReader.Instance.LoadThumbnail(Element);

                            if (_extraLargeIcon == null)
                            {
                                GetSpecificIconAsync(IconSize.ExtraLarge, img =>
                                {
                                    _extraLargeIcon = img;
                                });
                            }
                            else
                            {
                                OnPropertyChanged("ExtraLargeIcon");
                            }
                        }
                        else
                        {
                            GetSpecificIconAsync(IconSize.ExtraLarge, img =>
                            {
                                _extraLargeIcon = img;
                            });
                        }
                    }
                }

                return _extraLargeIcon;
            }
        }

        /*FSRight*/
        public bool OwnerCanRead
        {
            // All nine rights properties read and write the element's Right object directly; each
            // setter ignores unchanged values, so no redundant notice fires.
            get
            {
                return _element.Right.OwnerCanRead;
            }
            set
            {
                if (value == _element.Right.OwnerCanRead) return;

                _element.Right.OwnerCanRead = value;
                OnPropertyChanged("OwnerCanRead");
            }
        }

        public bool OwnerCanWrite
        {
            get
            {
                return _element.Right.OwnerCanWrite;
            }
            set
            {
                if (value == _element.Right.OwnerCanWrite) return;

                _element.Right.OwnerCanWrite = value;
                OnPropertyChanged("OwnerCanWrite");
            }
        }

        public bool OwnerCanExec
        {
            get
            {
                return _element.Right.OwnerCanExec;
            }
            set
            {
                if (value == _element.Right.OwnerCanExec) return;

                _element.Right.OwnerCanExec = value;
                OnPropertyChanged("OwnerCanExec");
            }
        }

        public bool GroupCanRead
        {
            get
            {
                return _element.Right.GroupCanRead;
            }
            set
            {
                if (value == _element.Right.GroupCanRead) return;

                _element.Right.GroupCanRead = value;
                OnPropertyChanged("GroupCanRead");
            }
        }

        public bool GroupCanWrite
        {
            get
            {
                return _element.Right.GroupCanWrite;
            }
            set
            {
                if (value == _element.Right.GroupCanWrite) return;

                _element.Right.GroupCanWrite = value;
                OnPropertyChanged("GroupCanWrite");
            }
        }

        public bool GroupCanExec
        {
            get
            {
                return _element.Right.GroupCanExec;
            }
            set
            {
                if (value == _element.Right.GroupCanExec) return;

                _element.Right.GroupCanExec = value;
                OnPropertyChanged("GroupCanExec");
            }
        }

        public bool AllCanRead
        {
            get
            {
                return _element.Right.AllCanRead;
            }
            set
            {
                if (value == _element.Right.AllCanRead) return;

                _element.Right.AllCanRead = value;
                OnPropertyChanged("AllCanRead");
            }
        }

        public bool AllCanWrite
        {
            get
            {
                return _element.Right.AllCanWrite;
            }
            set
            {
                if (value == _element.Right.AllCanWrite) return;

                _element.Right.AllCanWrite = value;
                OnPropertyChanged("AllCanWrite");
            }
        }

        public bool AllCanExec
        {
            get
            {
                return _element.Right.AllCanExec;
            }
            set
            {
                if (value == _element.Right.AllCanExec) return;

                _element.Right.AllCanExec = value;
                OnPropertyChanged("AllCanExec");
            }
        }

        /// <summary>
        /// Exposes Tools.RenderScale for binding; ElementViewModel_DpiChanged raises its change
        /// notice.
        /// </summary>
        public double RenderScale
        {
            get
            {
                return Tools.RenderScale;
            }
        }

        /// <summary>
        /// Divides by the render scale so the product with the scale stays 256: 256 at scale 1.0,
        /// about 170.7 at scale 1.5.
        /// </summary>
        public double ScaledSize
        {
            get
            {
                return 256 / Tools.RenderScale;
            }
        }

        /// <summary>
        /// Same scaling for 262: 262 at scale 1.0, about 174.7 at scale 1.5.
        /// </summary>
        public double ScaledWidth
        {
            get
            {
                return 262 / Tools.RenderScale;
            }
        }

        #endregion

        #region évènements

        /// <summary>
        /// Caches are emptied before the notices so that the next icon reads rebuild with frame
        /// choices based on the new RenderScale.
        /// </summary>
        private void ElementViewModel_DpiChanged(object sender, EventArgs e)
        {
            ClearIcon();
            OnPropertyChanged("RenderScale");
            OnPropertyChanged("Icon");
        }

        #endregion évènements

        #region private methods

        /// <summary>
        /// Runs on the task started through StartSTATask. The index lookup happens on that thread;
        /// only the image load, cache write and Icon notice go to the main thread. The empty string
        /// return only satisfies the Func&lt;string&gt; signature.
        /// </summary>
        private String GetSpecificSmallIcon()
        {
            int index = IconReader.Instance.GetIconIndex(Element, IconSize.Small);

            Tools.PerformOnMainThread(() =>
            {
                _smallIcon = IconReader.Instance.LoadIconIndex(Element, IconSize.Small, index);

                OnPropertyChanged("Icon");
            });

            return "";
        }

        /// <summary>
        /// Starts a thread-pool task for the index lookup, then loads the image on the main thread.
        /// For ExtraLarge the result goes straight into _extraLargeIcon with an ExtraLargeIcon
        /// notice and the action is skipped. For other sizes the action stores it and Icon is
        /// announced.
        /// </summary>
        public void GetSpecificIconAsync(IconSize size, Action<ImageSource> action)
        {
            Task.Factory.StartNew(() =>
            {
                int index = IconReader.Instance.GetIconIndex(Element, size);

                Tools.PerformOnMainThread(() =>
                {
                    ImageSource sizedIcon = IconReader.Instance.LoadIconIndex(Element, size, index);
                    if (size == IconSize.ExtraLarge)
                    {
                        _extraLargeIcon = sizedIcon;
                        OnPropertyChanged("ExtraLargeIcon");
                    }
                    else
                    {
                        action(sizedIcon);
                        OnPropertyChanged("Icon");
                    }
                });
            });
        }

        /// <summary>
        /// Picks a fallback .ico by kind: executables first, then FSDirectory, then any other
        /// element as a document. The decoder is created only when none exists, so one set earlier
        /// (for example the earth set of a remote root) wins over the kind chosen here.
        /// </summary>
        private BitmapSource GetGenericIcon(IconSize size)
        {
            BitmapSource sizedIcon = null;

            if (IconReader.Instance.IsExecutable(Element))
            {
                if (_bitmapDecoder == null)
                    _bitmapDecoder = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/Icons/generic_application.ico"), BitmapCreateOptions.None, BitmapCacheOption.None);
            }
            else if (Element is FSDirectory)
            {
                if (_bitmapDecoder == null)
                    _bitmapDecoder = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/Icons/generic_folder.ico"), BitmapCreateOptions.None, BitmapCacheOption.None);
            }
            else
            {
                if (_bitmapDecoder == null)
                    _bitmapDecoder = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/Icons/generic_document.ico"), BitmapCreateOptions.None, BitmapCacheOption.None);
            }

            // Frame indices per size: ExtraLarge takes 7, Large takes 2, Small takes 6.
            if (size == IconSize.ExtraLarge)
                sizedIcon = _bitmapDecoder.Frames[7];
            if (size == IconSize.Large)
                sizedIcon = _bitmapDecoder.Frames[2];
            if (size == IconSize.Small)
                sizedIcon = _bitmapDecoder.Frames[6];

            return sizedIcon;
        }
        #endregion

        /// <summary>
        /// Passes a null property name; under the INotifyPropertyChanged convention used by WPF, a
        /// null name means every property changed.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Disposes child view models recursively through their OnDispose. It then removes all
        /// message subscriptions of this instance on a background task, so the unsubscribe may
        /// finish after this method returns.
        /// </summary>
        protected override void OnDispose()
        {
            if (_childs != null)
            {
                foreach (ElementViewModel model in _childs)
                {
                    model.OnDispose();
                }
            }

            Task.Factory.StartNew(() =>
            {
                MessageAggregator.Default.Unsubscribe(this);
            });
        }

        /// <summary>
        /// Handler for LocalFormatChangedMessage; raises DisplayModificationDate so its
        /// culture-formatted text is rebuilt.
        /// </summary>
        private void OnLocalChanged(LocalFormatChangedMessage m)
        {
            OnPropertyChanged("DisplayModificationDate");
        }

        /// <summary>
        /// Nulls the four size caches so each getter rebuilds on its next read, then raises Icon.
        /// The stored Icon value and the decoder are kept.
        /// </summary>
        private void ClearIcon()
        {
            _smallIcon = null;
            _mediumIcon = null;
            _largeIcon = null;
            _extraLargeIcon = null;
            OnPropertyChanged("Icon");
        }
    }
}
