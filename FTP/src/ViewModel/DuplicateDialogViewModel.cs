/*
 * Holds the state behind a dialog that asks how to resolve a name clash between an original
 * element and a duplicate, offering move, don't move, move both and skip. The constructor receives
 * both ElementViewModel instances, and the read-only text and icon properties derive their values
 * from them on each read. Each command calls one of the four choice methods, which records a
 * DuplicateDialogResult and raises a CloseWindow change; the caller then reads Result, KeepForAll
 * and NewName. An associated DpiAwareWindow, once set, feeds DPI changes back into
 * TextFormattingMode.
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
    
    /// <summary>
    /// Every change notification goes through ViewModelBase.OnPropertyChanged with a plain string,
    /// so each string must match its property name exactly.
    /// </summary>
    public class DuplicateDialogViewModel : ViewModelBase
    {
        private RelayCommand _moveCommand;
        private RelayCommand _dontMoveCommand;
        private RelayCommand _moveBothCommand;
        private RelayCommand _skipCommand;
        /// <summary>
        /// Stays DuplicateDialogResultCancel from construction until Move, DontMove, MoveBoth or
        /// Skip overwrites it; the last of them to run wins.
        /// </summary>
        private DuplicateDialogResult _result;
        private ElementViewModel _originalElement;
        private ElementViewModel _duplicateElement;
        private string _newName;
        private bool _keepForAll;
        private int _conflictsCount;
        private bool _hasMulitpleDuplicate;
        /// <summary>
        /// Set at most once through AssociatedWindow; its DpiChanged event is the only trigger for
        /// TextFormattingMode notifications.
        /// </summary>
        private DpiAwareWindow _associatedWindow;

        public DuplicateDialogViewModel(ElementViewModel originalElement, ElementViewModel duplicateElement)
        {
            // Assigning through the properties runs their equality guards and raises the
            // OriginalElement and DuplicateElement notifications; the two false assignments below
            // match the field defaults, so their guards return early and raise nothing.
            this.OriginalElement = originalElement;
            this.DuplicateElement = duplicateElement;
            this.HasMultipleDuplicate = false;
            this.KeepForAll = false;
            _result = DuplicateDialogResult.DuplicateDialogResultCancel;
        }

        /// <summary>
        /// Choose the mode "Move"
        /// </summary>
        public void Move()
        {
            _result = DuplicateDialogResult.DuplicateDialogResultMove;
            // CloseWindow is an auto-property and raises nothing by itself, so each choice method
            // raises the notification explicitly after storing the result; DontMove, MoveBoth and
            // Skip repeat this order.
            this.CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }
        /// <summary>
        /// Choose the mode "Don't move"
        /// </summary>
        public void DontMove()
        {
            _result = DuplicateDialogResult.DuplicateDialogResultDontMove;
            this.CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }
        /// <summary>
        /// Choose the mode "Move Both"
        /// </summary>
        public void MoveBoth()
        {
            _result = DuplicateDialogResult.DuplicateDialogResultMoveBoth;
            this.CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }
        /// <summary>
        /// Choose the mode "Skip"
        /// </summary>
        public void Skip()
        {
            _result = DuplicateDialogResult.DuplicateDialogResultSkip;
            this.CloseWindow = true;
            OnPropertyChanged("CloseWindow");
        }

        private void associatedWindow_DpiChanged(object sender, EventArgs e)
        {
            // Re-raises TextFormattingMode so its getter is evaluated again against the window's
            // new Scaling value.
            this.OnPropertyChanged("TextFormattingMode");
        }

        public DpiAwareWindow AssociatedWindow
        {
            get { return _associatedWindow; }
            set
            {
                // Only the first assignment takes effect, so the handler is attached once and
                // later values, including null, are ignored; the first value must not be null,
                // because the next statement subscribes to its event.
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
                    // A Scaling of exactly 100 selects Display; any other value, for example 125
                    // or 150, selects Ideal. Without a window the getter falls back to Display.
                    return this.AssociatedWindow.Scaling == 100 ? TextFormattingMode.Display : TextFormattingMode.Ideal;
                }

                return TextFormattingMode.Display;
            }
        } 

        /// <summary>
        /// Left null until a choice method sets it to true; nothing in this class sets it back.
        /// </summary>
        public bool? CloseWindow { get; set; }
        /// <summary>
        /// Get the chosen result
        /// </summary>
        public DuplicateDialogResult Result
        {
            get { return _result; }
        }
        /// <summary>
        /// Get the size stretch mode of icons
        /// </summary>
        public Stretch IconStretch
        {
            // Compares only the operating system's major version: a version such as 5.1 gives
            // Stretch.None together with the medium icons below, while 6.0 or higher gives
            // UniformToFill with the extra-large icons.
            get { return Environment.OSVersion.Version.Major < 6 ? Stretch.None : Stretch.UniformToFill; }
        }
        /// <summary>
        /// Get the original icon in large format
        /// </summary>
        public ImageSource OriginalIcon
        {
            // Reads _originalElement directly, so it throws if the original element is null;
            // DuplicateIcon behaves the same for the duplicate.
            get { return Environment.OSVersion.Version.Major < 6 ? _originalElement.MediumIcon : _originalElement.ExtraLargeIcon; }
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
        /// <summary>
        /// Gets a string describing the Original file location
        /// </summary>
        public string OriginalFileLocation
        {
            // Produces the text "name (folder)", with the name passed through Tools.GetFileName
            // and the folder taken from the element's FolderPath; both location strings are
            // rebuilt on every read.
            get { return string.Format("{0} ({1})", Tools.GetFileName(OriginalElement.Name), OriginalElement.Element.FolderPath); }
        }
        /// <summary>
        /// Gets a string describing the Dupplicate file location
        /// </summary>
        public string DuplicateFileLocation
        {
            get { return string.Format("{0} ({1})", Tools.GetFileName(DuplicateElement.Name), DuplicateElement.Element.FolderPath); }
        }
        /// <summary>
        /// Gets a string describing the original file size
        /// </summary>
        public string OriginalFileSize
        {
            // The localized duplicate_size template receives the size already formatted by
            // Tools.FormatFileSize; DuplicateFileSize does the same for the duplicate.
            get { return string.Format(Strings.duplicate_size, Tools.FormatFileSize(OriginalElement.Size)); }
        }
        /// <summary>
        /// Gets a string describing the dupplicate file size
        /// </summary>
        public string DuplicateFileSize
        {
            get { return string.Format(Strings.duplicate_size, Tools.FormatFileSize(DuplicateElement.Size)); }
        }
        /// <summary>
        /// Gets a string describing the original file's modification date
        /// </summary>
        public string OriginalFileModificationDate
        {
            get { return string.Format(Strings.duplicate_dateModified, OriginalElement.ModificationDate.ToString()); }
        }
        /// <summary>
        /// Gets a string describing the dupplicate file's modification date
        /// </summary>
        public string DuplicateFileModificationDate
        {
            get { return string.Format(Strings.duplicate_dateModified, DuplicateElement.ModificationDate.ToString()); }
        }
        /// <summary>
        /// Gets a string of the new filename for the "Move both" mode
        /// </summary>
        public string NewNameDescription
        {
            // Formats whatever _newName holds at read time into the move-both template; the
            // NewName setter raises no notification, so a later change to NewName shows up here
            // only when this text is read again.
            get { return string.Format(Strings.duplicate_moveBothDescription, _newName); }
        }
        /// <summary>
        /// Gets a string of the new filename for the "Move both" mode
        /// </summary>
        public string NewName
        {
            get { return _newName; }
            set
            {
                _newName = value;
            }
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
                // Also raises KeepForAllText because that text embeds the count; for example,
                // setting 3 re-formats duplicate_keepForNext with 3.
                if (_conflictsCount == value) return;
                _conflictsCount = value;
                OnPropertyChanged("ConflictsCount");
                OnPropertyChanged("KeepForAllText");
            }
        }

        public string KeepForAllText
        {
            get { return string.Format(Strings.duplicate_keepForNext, _conflictsCount); }
            set { }
        }

        public bool HasMultipleDuplicate
        {
            get { return _hasMulitpleDuplicate; }
            set
            {
                if (_hasMulitpleDuplicate == value) return;
                _hasMulitpleDuplicate = value;
                OnPropertyChanged("HasMultipleDuplicate");
            }
        }

        public RelayCommand MoveCommand
        {
            get
            {
                // Created on the first read and cached in the field, so every later read returns
                // the same instance; its can-execute delegate returns true unconditionally, and
                // the other three commands follow the same pattern.
                return _moveCommand ?? (_moveCommand = new RelayCommand(
                    () =>
                    {
                        Move();
                    },
                    () =>
                    {
                        //return true if command should execute
                        return true;
                    }
                    ));
            }
        }

        public RelayCommand DontMoveCommand
        {
            get
            {
                return _dontMoveCommand ?? (_dontMoveCommand = new RelayCommand(
                    () =>
                    {
                        DontMove();
                    },
                    () =>
                    {
                        //return true if command should execute
                        return true;
                    }
                    ));
            }
        }

        public RelayCommand MoveBothCommand
        {
            get
            {
                return _moveBothCommand ?? (_moveBothCommand = new RelayCommand(
                    () =>
                    {
                        MoveBoth();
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
