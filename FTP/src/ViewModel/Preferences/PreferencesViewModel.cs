namespace FTP.ViewModel.Preferences
{
    using System.Collections.ObjectModel;
    using SybeTra.Mvvm.Commands;
    using FTP.Controls;
    using FTP.Properties;
    using FTP.Shared;

    /// <summary>
    /// Preferences view model.
    /// </summary>
    public class PreferencesViewModel : ViewModelBase
    {
        #region Private Fields

        private RelayCommand _okayCommand;

        private RelayCommand _reportBugCommand;

        private int _selectedIndex;

        #endregion

        /// <summary>
        /// The window associated to the VM.
        /// </summary>
        /// <param name="associatedWindow">Window readonly properties.</param>
        public PreferencesViewModel(DpiAwareWindow associatedWindow)
        {
            // Add Panes.
            Panes = new ObservableCollection<PaneViewModel>();
            Panes.Add(new GeneralViewModel());
            Panes.Add(new TransfersViewModel());
            Panes.Add(new ConnectionViewModel());
            Panes.Add(new BookmarksViewModel());

            // The update pane is added only on Windows 7 or later, so pane indices after it differ
            // between systems.
            if (Tools.IsWindows7OrHigher())
            {
                Panes.Add(new UpdateViewModel());
            }

            // This licence pane is built without a window, so its DPI handling is not hooked up.
            Panes.Add(new LicenseViewModel());
            Panes.Add(new AboutViewModel());

            // Associated Window.
            AssociatedWindow = associatedWindow;
            AssociatedWindow.DpiChanged += new System.EventHandler(AssociatedWindow_DPIChanged);
        }

        /// <summary>
        /// Gets the associated window.
        /// </summary>
        public DpiAwareWindow AssociatedWindow { get; private set; }

        /// <summary>
        /// Gets the text formatting mode.
        /// </summary>
        public System.Windows.Media.TextFormattingMode TextFormattingMode
        {
            get
            {
                if (AssociatedWindow.Scaling == 100)
                {
                    return System.Windows.Media.TextFormattingMode.Display;
                }
                else
                {
                    return System.Windows.Media.TextFormattingMode.Ideal;
                }
            }
        }

        /// <summary>
        /// Gets the panes of the VM.
        /// </summary>
        public ObservableCollection<PaneViewModel> Panes { get; private set; }

        /// <summary>
        /// Gets the selected index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return this._selectedIndex;
            }

            set
            {
                this._selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
                // IsDefault depends on the selected pane, so it is refreshed together with
                // SelectedIndex.
                OnPropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// Gets or sets the value that indicated whether the window needs to be closed or not.
        /// </summary>
        public bool? CloseWindow
        {
            get;
            set;
        }

        #region Commands

        /// <summary>
        /// Gets the command to report a bug.
        /// </summary>
        public RelayCommand ReportBugCommand
        {
            get
            {
                if (this._reportBugCommand == null)
                {
                    this._reportBugCommand = new RelayCommand(
                            () => this.ReportBug(),
                            () => true);
                }

                return this._reportBugCommand;
            }
        }

        /// <summary>
        /// Gets the command for the OK button.
        /// </summary>
        public RelayCommand OKCommand
        {
            get
            {
                if (this._okayCommand == null)
                {
                    this._okayCommand = new RelayCommand(
                            () => this.ValidateOnOk(),
                            () => true);
                }

                return this._okayCommand;
            }
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether the selected pane is not a valid licence pane.
        /// </summary>
        /// <value><c>true</c> unless the selected pane is the licence pane of a valid product.</value>
        public bool IsDefault
        {
            get
            {
                // The bounds check runs first so an index beyond the panes yields true instead of
                // throwing; a negative index is not guarded.
                return SelectedIndex >= Panes.Count
                    || !(Panes[SelectedIndex] is LicenseViewModel)
                    || !(Panes[SelectedIndex] as LicenseViewModel).IsValid;
            }
        }

        #region Public Methods

        /// <summary>
        /// Load method used to reset the settings to there previous values.
        /// </summary>
        public void Load()
        {
            // Reload discards unsaved changes made in the panes and restores the last saved
            // settings.
            Settings.Default.Reload();
        }

        #endregion

        /// <summary>
        /// Called when the VM is disposed.
        /// </summary>
        protected override void OnDispose()
        {
            Panes.Clear();
        }

        private void AssociatedWindow_DPIChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged("TextFormattingMode");
        }

        private void ValidateOnOk()
        {
            // Save settings.
            Settings.Default.Save();

            // Close the window.
            this.CloseWindow = true;
            // The view watches CloseWindow to close itself, since the view model has no reference
            // to close the window directly.
            OnPropertyChanged("CloseWindow");
        }

        private void ReportBug()
        {
            ShellExtensions.OpenWebBrowser(@"http://www.vendor.example/steed/support#contactUs");
        }
    }
}
