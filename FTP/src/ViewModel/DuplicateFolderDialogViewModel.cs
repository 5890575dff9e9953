/*
 * Backs a dialog that asks what to do when a folder with the same name already exists, offering
 * merge or skip. Both folders arrive as ElementViewModel instances in the constructor, and the
 * text and icon properties are computed from them on each read. MergeCommand and SkipCommand call
 * Merge and Skip, which record a DuplicateFolderDialogResult and raise a CloseWindow change for
 * the caller to act on, after which Result and KeepForAll carry the decision.
 */
namespace FTP.ViewModel
{
    using FTP.Controls;
    using FTP.Properties;
    using FTP.Resources.Local;
    using FTP.Shared;
    using SybeTra.Mvvm.Commands;
    using System;
    using System.Windows;
    using System.Windows.Media;
    
    public class DuplicateFolderDialogViewModel : ViewModelBase
    {
        private RelayCommand _skipCommand;
        private RelayCommand _mergeCommand;
        /// <summary>
        /// Starts as Cancel and changes only when Merge or Skip runs; whichever runs last
        /// determines Result.
        /// </summary>
        private DuplicateFolderDialogResult _result;
        private ElementViewModel _originalElement;
        private ElementViewModel _duplicateElement;
        private bool _keepForAll;
        private int _conflictsCount;
        private bool _hasMultipleDuplicate;
        private DpiAwareWindow _associatedWindow;

        public DuplicateFolderDialogViewModel(ElementViewModel originalElement, ElementViewModel duplicateElement)
        {
            // The property setters raise notifications for both elements, while the two false
            // assignments equal the field defaults and are stopped by the equality guards.
            this.OriginalElement = originalElement;
            this.DuplicateElement = duplicateElement;
            this.HasMultipleDuplicate = false;
            this.KeepForAll = false;
            _result = DuplicateFolderDialogResult.Cancel;
        }

        /// <summary>
        /// Choose the mode "Merge"
        /// </summary>
        public void Merge()
        {
            _result = DuplicateFolderDialogResult.Merge;
            this.CloseWindow = true;
            // CloseWindow is an auto-property, so the notification is raised here by hand after
            // the result is stored; Skip follows the same order.
            OnPropertyChanged("CloseWindow");
        }
        
        /// <summary>
        /// Choose the mode "Skip"
        /// </summary>
        public void Skip()
        {
            _result = DuplicateFolderDialogResult.Skip;
            this.CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }

        private void associatedWindow_DpiChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged("TextFormattingMode");
        }

        public DpiAwareWindow AssociatedWindow
        {
            get { return _associatedWindow; }
            set
            {
                // Attaches the DpiChanged handler on the first assignment only and drops later
                // assignments; a null first value would fail on the subscription.
                if (_associatedWindow == null)
                {
                    _associatedWindow = value;
                    _associatedWindow.DpiChanged += associatedWindow_DpiChanged;
                }
            }
        }

        public TextFormattingMode TextFormattingMode
        {
            get
            {
                if (AssociatedWindow != null)
                {
                    // A Scaling of 100 maps to Display and anything else, such as 125, maps to
                    // Ideal; with no window attached the result is Display.
                    return this.AssociatedWindow.Scaling == 100 ? TextFormattingMode.Display : TextFormattingMode.Ideal;
                }

                return TextFormattingMode.Display;
            }
        } 

        public bool? CloseWindow { get; set; }
        /// <summary>
        /// Get the chosen result
        /// </summary>
        public DuplicateFolderDialogResult Result
        {
            get { return _result; }
        }
        /// <summary>
        /// Get the size stretch mode of icons
        /// </summary>
        public Stretch IconStretch
        {
            // A major version below 6 selects Stretch.None and the medium icons; 6 or above
            // selects UniformToFill and the extra-large icons.
            get { return Environment.OSVersion.Version.Major < 6 ? Stretch.None : Stretch.UniformToFill; }
        }
        /// <summary>
        /// Get the original icon in large format
        /// </summary>
        public ImageSource OriginalIcon
        {
            get { return Environment.OSVersion.Version.Major < 6 ? _originalElement.MediumIcon :_originalElement.ExtraLargeIcon; }
        }
        /// <summary>
        /// Get the duplicate icon in large format
        /// </summary>
        public ImageSource DuplicateIcon
        {
            get { return Environment.OSVersion.Version.Major < 6 ? _duplicateElement.MediumIcon : _duplicateElement.ExtraLargeIcon; }
        }
        /// <summary>
        /// Get or set the original ElementViewModel
        /// </summary>
        public ElementViewModel OriginalElement
        {
            get { return _originalElement; }
            set
            {
                if (_originalElement == value) return;
                _originalElement = value;
                OnPropertyChanged("OriginalElement");
            }
        }
        /// <summary>
        /// Get or set the duplicate ElementViewModel
        /// </summary>
        public ElementViewModel DuplicateElement
        {
            get { return _duplicateElement; }
            set
            {
                if (_duplicateElement == value) return;
                _duplicateElement = value;
                OnPropertyChanged("DuplicateElement");
            }
        }

        public string Already
        {
            // Inserts the original element's Name into the duplicateFolder_already template; this
            // class exposes creation dates rather than sizes or modification dates.
            get { return string.Format(Strings.duplicateFolder_already, OriginalElement.Name); }
        }
        /// <summary>
        /// Gets a string describing the original folder creation date
        /// </summary>
        public string OriginalFolderCreationDate
        {
            // Both creation-date strings use the same template and differ only in which element
            // they read.
            get { return string.Format(Strings.duplicateFolder_dateCreated, OriginalElement.CreationDate.ToString()); }
        }
        /// <summary>
        /// Gets a string describing the dupplicate folder creation date
        /// </summary>
        public string DuplicateFolderCreationDate
        {
            get { return string.Format(Strings.duplicateFolder_dateCreated, DuplicateElement.CreationDate.ToString()); }
        }

        public bool KeepForAll
        {
            get { return _keepForAll; }
            set
            {
                if (_keepForAll == value) return;
                _keepForAll = value;
                OnPropertyChanged("KeepForAll");
            }
        }

        public int ConflictsCount
        {
            get { return _conflictsCount; }
            set
            {
                if (_conflictsCount == value) return;
                _conflictsCount = value;
                OnPropertyChanged("ConflictsCount");
                // KeepForAllText is formatted from the count, so it is notified together with
                // ConflictsCount; setting the count to 4, for instance, re-formats
                // duplicateFolder_doThisForAll with 4.
                OnPropertyChanged("KeepForAllText");
            }
        }

        public string KeepForAllText
        {
            get { return string.Format(Strings.duplicateFolder_doThisForAll, _conflictsCount); }
            set{}
        }

        public bool HasMultipleDuplicate
        {
            get { return _hasMultipleDuplicate; }
            set
            {
                if (_hasMultipleDuplicate == value) return;
                _hasMultipleDuplicate = value;
                OnPropertyChanged("HasMultipleDuplicate");
            }
        }

        public RelayCommand MergeCommand
        {
            get
            {
                // Built lazily and cached, so the same command object is returned on every read;
                // the can-execute delegate returns true, so the command is never disabled, and
                // SkipCommand follows the same pattern.
                return _mergeCommand ?? (_mergeCommand = new RelayCommand(
                    () =>
                    {
                        Merge();
                    },
                    () =>
                    {
                        //return true if command should execute
                        return true;
                    }
                    ));
            }
        }

        public RelayCommand SkipCommand
        {
            get
            {
                return _skipCommand ?? (_skipCommand = new RelayCommand(
                    () =>
                    {
                        Skip();
                    },
                    () =>
                    {
                        //return true if command should execute
                        return true;
                    }
                    ));
            }
        }
    }
}
