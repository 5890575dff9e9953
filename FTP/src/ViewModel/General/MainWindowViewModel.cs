/*
 * Drives the main window: it keeps the list of content tabs and tracks the selected one. It also
 * assigns the shared command object's tab, preferences and close commands to handlers in this
 * class. Setting SelectedIndex copies the chosen tab's cursor, disconnect command and search
 * target into window-level properties. Messages from the aggregator keep these in step when file
 * browsers connect, disconnect or become active. While transfers run, a background thread polls
 * the global transmission manager and shows overall progress on the taskbar. The class also
 * chooses between the start screen and direct use on launch, and handles trial state, command-line
 * switches and the delayed update check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using SybeTra.License;
using SybeTra.Mvvm.Commands;

using FTP.Messages;
using FTP.Data;
using FTP.Data.TransmissionManager;
using FTP.Configuration;
using FTP.Shared;
using FTP.ViewModel.Preferences;
using FTP.Controls;

using Microsoft.WindowsAPICodePack.Dialogs;


namespace FTP.ViewModel.General
{
	public class MainWindowViewModel : ViewModelBase
	{

		#region Private members

		/// <summary>
		/// Backing list for Tabs. The getter creates it on first access and hooks the default
		/// collection view's CurrentChanging event at that point.
		/// </summary>
		ObservableCollection<ContentViewModel> _tabs;
		/// <summary>
		/// Shared command holder received in the constructor. Its tab and window commands are
		/// assigned here, so toolbar and keyboard bindings reach this class.
		/// </summary>
		private readonly CommandViewModel _commandViewModel;
		private RelayCommand<MouseEventArgs> _blockAddTabCommand;
		private RelayCommand<ContentViewModel> _closeTabThumbnailCommand;

		private int _selectedIndex;
		private Cursor _cursor;
		private bool _searchEnabled;
		private string _defaultSearchText;
		private FileBrowserViewModel _searchFileBrowser;

		private SybeTra.AppUpdater.Updater _appUpdater;

		/// <summary>
		/// Set by TabsView_CurrentChanging and cleared by SwitchTab. While it is set, SwitchTab
		/// only wraps the current index and does not step it.
		/// </summary>
		private bool _changed;
		private ICommand _focusSearchCommand;
		/// <summary>
		/// FocusInSearch pulses this value: the view sees true and then false, so a repeated
		/// request still raises a change.
		/// </summary>
		private bool _focusInSearch;
		private Manager _manager;
		/// <summary>
		/// Set once the user closes the trial bar. From then on TrialBarVisibility returns
		/// Collapsed.
		/// </summary>
		private bool _askForClose;
		private RelayCommand _activateApplicationCommand;
		private RelayCommand _closeTrialBarCommand;

		#endregion

		#region Constructor

		public MainWindowViewModel(CommandViewModel commandViewModel)
		{
			SiteJumpList.InitJumpList();
			_commandViewModel = commandViewModel;

			// Every command is built with an always-true CanExecute, so each handler decides what
			// to do. For example, CloseTab closes the whole window when only one tab is left.
			this.CommandViewModel.AddTabCommand = new RelayCommand(AddTab, () => true);
			this.CommandViewModel.CloseTabCommand = new RelayCommand<ContentViewModel>(CloseTab, e => true);
			this.CommandViewModel.SwitchTabCommand = new RelayCommand<string>(SwitchTab, e => true);
			this.CommandViewModel.SelectTabCommand = new RelayCommand<ContentViewModel>(SelectViewModel, e => true);
			this.CommandViewModel.CloseApplicationCommand = new RelayCommand<System.ComponentModel.CancelEventArgs>(CloseApplication, e => true);
			this.CommandViewModel.ShowPreferencesCommand = new RelayCommand(ShowPreferences, () => true);
			this.CommandViewModel.GoToTabCommand = new RelayCommand<string>(GoToTab, e => true);
			this.CommandViewModel.GoToLastTabCommand = new RelayCommand(GoToLastTab, () => true);

			// These handlers must be attached before any tab exists. StartUsingApplication below
			// calls AddTab, and the new tab has to be marked closable, watched for IsConnected and
			// activated through the SelectedIndex change.
			Tabs.CollectionChanged += Tabs_CollectionChanged;
			PropertyChanged += MainWindowViewModel_PropertyChanged;
			(Application.Current.MainWindow as AeroWindow).DpiChanged += MainWindowViewModel_DPIChanged;

			SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<DisconnectSiteMessage>(this, OnDisconnectSite);
			SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<ChangeCursorMessage>(this, OnChangeCursor);
			SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<FileBrowserActiveMessage>(this, OnFileBrowserActive);
			SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<StartUsingApplicationMessage>(this, OnStartUsingApplication);
			SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<ActivatedApplicationMessage>(this, OnActivatedApplication);

			// AnyTransferStarted starts the taskbar polling thread, and AllTransfersEnded releases
			// it through _waitHandle.
			GlobalTransmissionManager.Instance.AnyTransferStarted += OnAllTransfersStarted;
			GlobalTransmissionManager.Instance.AllTransfersEnded += OnAllTransfersEnded;

			// Created unsignalled. UpdateProgress waits on it between polls, so calling Set ends
			// the loop without waiting for the next timeout.
			_waitHandle = new System.Threading.AutoResetEvent(false);
			_focusInSearch = false;

			_manager = new Manager();

			// EndTrial is only created for an expired trial and stays null otherwise.
			if (_manager.ProductState == State.ExpiredTrial)
				EndTrial = new EndTrialViewModel();

			// On first launch the start screen is shown and UseApplication stays false. The first
			// tab and the updater come later, when StartUsingApplicationMessage arrives and
			// OnStartUsingApplication runs.
			if (!Properties.Settings.Default.HasBeenLaunchBefore)
			{
				StartScreen = new StartScreenViewModel();
				UseApplication = false;
				OnPropertyChanged("UseApplication");
			}
			else
			{
				StartUsingApplication();
			}
		}

		#endregion

		#region Public Properties

		public StartScreenViewModel StartScreen { get; private set; }
		public EndTrialViewModel EndTrial { get; private set; }

		/// <summary>
		/// At exactly 100 percent scaling, text snaps to device pixels (Display). Any other scaling
		/// uses Ideal. The DPI handler re-announces this property.
		/// </summary>
		public System.Windows.Media.TextFormattingMode TextFormattingMode
		{
			get
			{
				if ((Application.Current.MainWindow as AeroWindow).Scaling == 100)
					return System.Windows.Media.TextFormattingMode.Display;

				return System.Windows.Media.TextFormattingMode.Ideal;
			}
		}

		/// <summary>
		/// Minimum size is 800 by 600 multiplied by the window's scale factor. For example, a
		/// factor of 1.5 gives 1200 by 900.
		/// </summary>
		public Double MinWidth
		{
			get
			{
				return 800 * (Application.Current.MainWindow as AeroWindow).ScaleFactor;
			}
		}

		public Double MinHeight
		{
			get
			{
				return 600 * (Application.Current.MainWindow as AeroWindow).ScaleFactor;
			}
		}

		public String WindowTitle
		{
			get
			{
				return "Steed";
			}
		}

		public bool UseApplication { get; set; }

		public Cursor Cursor
		{
			get { return _cursor; }
			set
			{ 
				_cursor = value;
				OnPropertyChanged("Cursor");
			}
		}
		
		/// <summary>
		/// The setter raises the change with the assigned value and then resets to false with a
		/// second notification. The binding reacts to the pulse while the stored value always ends
		/// as false.
		/// </summary>
		public bool FocusInSearch {
			get { return _focusInSearch; }
			set
			{
				_focusInSearch = value;
				OnPropertyChanged("FocusInSearch");
				_focusInSearch = false;
				OnPropertyChanged("FocusInSearch");
			}
		}
			
		/// <summary>
		/// Created lazily. CanExecute follows SearchEnabled, so the shortcut does nothing while the
		/// selected tab is not connected.
		/// </summary>
		public ICommand FocusSearchCommand  {
			get
			{
				if (_focusSearchCommand == null)
					_focusSearchCommand = new RelayCommand(() => FocusInSearch = true, () => SearchEnabled);

				return _focusSearchCommand;
			}
		}


		public bool SearchEnabled
		{
			get { return _searchEnabled; }
			set
			{
				_searchEnabled = value;
				OnPropertyChanged("SearchEnabled");
			}
		}

		/// <summary>
		/// A count of 1 or less (including 0) uses the singular resource string, and anything
		/// larger uses the plural one. The count is formatted into whichever string is chosen.
		/// </summary>
		public String TrialDaysLeft
		{
			get
			{
				int daysLeft = _manager.NumberOfTrialDaysLeft;
				if (daysLeft <= 1)
					return String.Format(FTP.Resources.Local.Strings.trialBar_dayLeft, daysLeft);
				else
					return String.Format(FTP.Resources.Local.Strings.trialBar_daysLeft, daysLeft);
			}
		}

		/// <summary>
		/// Visible only while the product is in trial and the bar has not been closed. Every other
		/// combination gives Collapsed.
		/// </summary>
		public Visibility TrialBarVisibility
		{
			get
			{
				if (_askForClose == false && (_manager.ProductState == State.Trial))
				{
					return Visibility.Visible;
				}
				else if (_askForClose == true)
				{
					if (_manager.ProductState == State.Activated)
					{
						return Visibility.Collapsed;
					}
					else
					{
						return Visibility.Collapsed;
					}
				}
				else
				{
					return Visibility.Collapsed;
				}				
			}
			// The assigned value is not stored. Assigning anything only makes bindings re-read the
			// getter above.
			set
			{
				OnPropertyChanged("TrialBarVisibility");
			}
		}

		public Visibility TrialEndedVisibility
		{
			get
			{
				if (_manager.ProductState == State.ExpiredTrial)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		public RelayCommand ActivateApplicationCommand
		{
			get
			{
				if (_activateApplicationCommand == null)
				{
					_activateApplicationCommand = new RelayCommand(ActivateApplication, () => { return true; });
				}

				return _activateApplicationCommand;
			}
		}

		/// <summary>
		/// _askForClose is set before the notification, so the getter that bindings re-read already
		/// returns Collapsed.
		/// </summary>
		public RelayCommand CloseTrialBarCommand
		{
			get
			{
				if (_closeTrialBarCommand == null)
				{
					_closeTrialBarCommand = new RelayCommand(() => 
						{ 
							_askForClose = true;
							TrialBarVisibility = Visibility.Collapsed;
						},
						() => { return true; });
				}

				return _closeTrialBarCommand;
			}
		}

		public string DefaultSearchText
		{
			get { return _defaultSearchText; }
			set
			{
				// Returning early on an equal value avoids a redundant change notification.
				if (_defaultSearchText == value)
					return;

				_defaultSearchText = value;
				OnPropertyChanged("DefaultSearchText");
			}
		}

		public ObservableCollection<ContentViewModel> Tabs
		{
			get
			{
				if (_tabs == null)
				{
					_tabs = new ObservableCollection<ContentViewModel>();
					// Runs once, when the list is first created. Tab changes made through the view
					// therefore flag _changed for SwitchTab.
					CollectionViewSource.GetDefaultView(_tabs).CurrentChanging += TabsView_CurrentChanging;
				}
				return _tabs;
			}
		}

		/// <summary>
		/// Routes to CloseTabThumbnail, which closes with dispatch false, so no CloseTabMessage is
		/// published for this close.
		/// </summary>
		public RelayCommand<ContentViewModel> CloseTabThumbnailCommand
		{
			get
			{
				if (_closeTabThumbnailCommand == null)
					_closeTabThumbnailCommand = new RelayCommand<ContentViewModel>(CloseTabThumbnail,
						e => true);

				return _closeTabThumbnailCommand;
			}
		}

		/// <summary>
		/// BlockAddTab marks the mouse event handled, which stops it from reaching further
		/// handlers.
		/// </summary>
		public RelayCommand<MouseEventArgs> BlockAddTabCommand
		{
			get
			{
				if (_blockAddTabCommand == null)
					_blockAddTabCommand = new RelayCommand<MouseEventArgs>(BlockAddTab,
						e => true);

				return _blockAddTabCommand;
			}
		}

		public CommandViewModel CommandViewModel
		{
			get
			{
				return _commandViewModel;
			}
		}

		/// <summary>
		/// Each assignment raises PropertyChanged, which MainWindowViewModel_PropertyChanged uses
		/// to activate the tab. A value of -1 or one past the end is accepted here and ignored
		/// there.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				_selectedIndex = value;
				OnPropertyChanged("SelectedIndex");
			}
		}

		public FileBrowserViewModel SearchFileBrowser
		{
			get { return _searchFileBrowser; }
			set
			{
				if (_searchFileBrowser == value)
					return;

				_searchFileBrowser = value;
				OnPropertyChanged("SearchFileBrowser");
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// A DPI change alters both the scaling test and the scale factor, so all three dependent
		/// properties are re-announced.
		/// </summary>
		private void MainWindowViewModel_DPIChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("TextFormattingMode");

			OnPropertyChanged("MinWidth");
			OnPropertyChanged("MinHeight");
		}

		/// <summary>
		/// Runs on its own thread, started by OnAllTransfersStarted. About every 500 ms it reads
		/// overall progress and total and sets the taskbar value as a percent. It stops when
		/// _waitHandle is signalled or current equals total, and any exception ends it silently.
		/// </summary>
		public void UpdateProgress()
		{
			try
			{
				if (Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.IsPlatformSupported)
				{
					Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressState(Microsoft.WindowsAPICodePack.Taskbar.TaskbarProgressBarState.Normal);

					long total;
					long current;
					bool end;
					
					do
					{
						current = GlobalTransmissionManager.Instance.GetProgressAllFiles();
						total = GlobalTransmissionManager.Instance.GetTotalAllFiles();

						// Negative counters are treated as no data. Both become 0, which makes
						// current equal total and ends the loop after this pass.
						if (current < 0 || total < 0)
						{
							current = 0;
							total = 0;
						}

						int test = 100;
						int res = 0;

						// Multiplication happens first, in long arithmetic, so small fractions are
						// not lost. For example, 250 of 1000 gives 100*250/1000 = 25. A total of 0
						// leaves the value at 0.
						if (total > 0)
							res = (int)(test * current / total);

						Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressValue(res, test);

						// WaitOne returns true as soon as the handle is Set, which ends the loop.
						// After a 500 ms timeout it returns false and polling continues.
						end = _waitHandle.WaitOne(500);
					}while(!end && (current != total));
				}
			}
			catch(Exception){ }
		}

		System.Threading.EventWaitHandle _waitHandle;
		System.Threading.Thread _mainThread;

		/// <summary>
		/// Reset clears a signal left over from an earlier batch. Without it, the new thread would
		/// stop after its first pass.
		/// </summary>
		private void OnAllTransfersStarted(object sender, EventArgs e)
		{
			_waitHandle.Reset();
			_mainThread = new System.Threading.Thread(UpdateProgress);
			_mainThread.Start();
		}

		/// <summary>
		/// The handle is signalled first so the polling thread exits, and then the taskbar bar is
		/// cleared.
		/// </summary>
		private void OnAllTransfersEnded(object sender, EventArgs e)
		{
			_waitHandle.Set();

			if (Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.IsPlatformSupported)
			{
				Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressValue(0, 0);
				Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressState(Microsoft.WindowsAPICodePack.Taskbar.TaskbarProgressBarState.NoProgress);
			}
		}

		/// <summary>
		/// The key is placed in the view model and RegisterCommand runs before the dialog appears.
		/// The modal window then opens owned by the main window and already shows the outcome.
		/// </summary>
		private void PerformRegistration(String key)
		{
			RegisterApplication registerWindow = new RegisterApplication();
			LicenseViewModel vm = new LicenseViewModel(registerWindow);
			vm.EnteredLicense = key;
			vm.RegisterCommand.Execute(null);
			registerWindow.DataContext = vm;
			registerWindow.Owner = Application.Current.MainWindow;
			registerWindow.ShowDialog();
		}

		/// <summary>
		/// Each argument is tested against every switch on its own, so one argument can trigger
		/// several branches. When onLoad is true the tab created at startup is reused; otherwise a
		/// new tab is added first.
		/// </summary>
		public void ProcessCommandLineArgs(IList<String> args, Boolean onLoad)
		{
			if (args == null)
			{
				return;
			}

			foreach (var arg in args)
			{
				if (arg.Contains("/Dropbox"))
				{
					if (Application.Current.MainWindow != null)
						Application.Current.MainWindow.Activate();

					// The authorization code follows the switch, as in "/Dropbox:CODE".
					DropboxCallbackMessage msg = new DropboxCallbackMessage(arg.Substring(arg.IndexOf("/Dropbox") + 8).TrimStart(':'));
					SybeTra.Mvvm.Messenger.MessageAggregator.Default.Publish(msg);
				}

				if (arg.Contains("/License"))
				{
					if (Application.Current.MainWindow != null)
						Application.Current.MainWindow.Activate();

					// Only an argument that splits into exactly three colon-separated parts is
					// used, and its third part is the key. Any other count is ignored without a
					// message.
					var items = arg.Split(new char[]{':'});

					if (items.Length == 3)
					{
						String key = items[2];
						PerformRegistration(key);
					}
				}

				if (arg.Contains("/OpenSite:"))
				{
					if (!onLoad)
						this.AddTab();

					// The site goes to the last tab, which is the one just added, or the startup
					// tab when onLoad is true.
					Tabs[Tabs.Count - 1].Connect(arg);
				}

				if (arg.Contains("/NewTab"))
				{
					if (!onLoad)
						this.AddTab();
				}
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Drops every aggregator subscription this instance made in the constructor.
		/// </summary>
		protected override void OnDispose()
		{
			SybeTra.Mvvm.Messenger.MessageAggregator.Default.Unsubscribe(this);
		}

		/// <summary>
		/// Order matters here: the first tab is added, then the window switches from the start
		/// screen to the tabs. The updater only runs on Windows 7 or later.
		/// </summary>
		private void StartUsingApplication()
		{
			AddTab();

			this.UseApplication = true;
			OnPropertyChanged("UseApplication");

			if (Tools.IsWindows7OrHigher())
			{
				LaunchUpdater();
			}
		}

		private void LaunchUpdater()
		{
			// The updater starts three seconds later on a pool thread, and is then built on the
			// main thread through Tools.PerformOnMainThread.
			Task.Factory.StartNew(() => {

				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));

				Tools.PerformOnMainThread(() =>
					{
						_appUpdater = new SybeTra.AppUpdater.Updater(Properties.Settings.Default.UpdateFeedUrl, System.Reflection.Assembly.GetExecutingAssembly().Location, SybeTra.AppUpdater.ConfigurationType.Custom);
						_appUpdater.X64Installer = Environment.Is64BitOperatingSystem;

						Uri resourceLocator = new Uri("pack://application:,,/Resources/Icons/steed.ico", UriKind.RelativeOrAbsolute);
						var iconImage = new System.Windows.Media.Imaging.IconBitmapDecoder(resourceLocator, BitmapCreateOptions.None, BitmapCacheOption.Default);
						_appUpdater.AppIcon = iconImage.Frames[1];
						_appUpdater.Configuration = new SteedConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

						_appUpdater.AllowAskForUpdate = false;
						_appUpdater.Start(-1);
					});
			});
		}

		/// <summary>
		/// Must run before the tab is removed. Every tab whose Index is at or above the closing
		/// tab's Index is decremented, including the closing tab itself. For example, indices 0, 1,
		/// 2 with 1 closing become 0, 0, 1, and the removal then leaves 0, 1.
		/// </summary>
		private void UpdateTabsIndex(ContentViewModel content)
		{
			foreach (ContentViewModel cvm in Tabs)
			{
				if (cvm.Index >= content.Index)
					cvm.Index--;
			}
		}

		/// <summary>
		/// A null tab counts as disconnected: search is disabled and the hint returns to the
		/// default text.
		/// </summary>
		private void EnableSearch(ContentViewModel cvm)
		{
			bool isConnected = false;
			if (cvm != null)
				isConnected = cvm.IsConnected;
			SearchEnabled = isConnected;

			if (isConnected)
			{
				BindSearchToFileBrowser(cvm.RightFileBrowser);
			}
			else
			{
				DefaultSearchText = FTP.Resources.Local.Strings.search_default;
			}
		}

		#endregion

		#region Event Handlers

		private void MainWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedIndex")
			{
				// Skips -1, meaning no selection, and indexes left past the end after a removal.
				if (SelectedIndex != -1 && SelectedIndex < Tabs.Count)
				{
					ContentViewModel selected = Tabs[SelectedIndex];

					if (selected.RightFileBrowser != null)
						_commandViewModel.DisconnectCommand = selected.RightFileBrowser.DisconnectCommand;

					Cursor = selected.Cursor;

					EnableSearch(selected);

					selected.Activate();
				}
			}
		}

		/// <summary>
		/// Removing the handler before adding it keeps each tab at exactly one subscription,
		/// however many times the collection changes. Each tab is also marked closable.
		/// </summary>
		private void Tabs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (ContentViewModel cvm in Tabs)
			{
				cvm.PropertyChanged -= Content_PropertyChanged;
				cvm.IsClosable = true;
				cvm.PropertyChanged += Content_PropertyChanged;
			}
		}

		/// <summary>
		/// Only a connection change on the selected tab affects the window's search state.
		/// </summary>
		void Content_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsConnected")
			{
				ContentViewModel cvm = sender as ContentViewModel;
				if (Tabs.IndexOf(cvm) == SelectedIndex)
					EnableSearch(cvm);
			}
		}

		/// <summary>
		/// Cancels a running search in the previous browser before switching targets. The hint text
		/// names the display name of the connector's protocol.
		/// </summary>
		private void BindSearchToFileBrowser(FileBrowserViewModel fbvm)
		{
			if (SearchFileBrowser != null && SearchFileBrowser != fbvm)
				SearchFileBrowser.CancelSearch();

			var type = ProtocolFactory.ForConnector(fbvm.Connector);
			DefaultSearchText = String.Format(FTP.Resources.Local.Strings.search_connected, type.DisplayName);
			SearchFileBrowser = fbvm;
		}

		/// <summary>
		/// Returns whether the tab was removed. With transfers running the user is asked, and a Yes
		/// marks the tab as closing and disconnects it. Without transfers, a connected tab is
		/// disconnected directly.
		/// </summary>
		private bool RemoveContent(ContentViewModel content, bool dispatchThumbnailCloseEvent)
		{
			bool closeTab = true;

			if (content.Connection != null)
			{
				if (content.Connection.FileTransmissionManager.IsTransferring())
				{
					closeTab = false;

					DialogService d = new DialogService();
					d.ShowTaskDialog(FTP.Resources.Local.Strings.messageBox_closeTabInstruction,
						"Steed",
						FTP.Resources.Local.Strings.messageBox_closeTabText,
						TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
						TaskDialogStandardIcon.Warning,
						(TaskDialogResult res) => {
							if (res == TaskDialogResult.Yes)
							{
								content.IsClosing = true;
								content.RightFileBrowser.DisconnectCommand.Execute(null);
								closeTab = true;
							}
					});
				}
				else
				{
					if (content.RightFileBrowser != null)
						content.RightFileBrowser.DisconnectCommand.Execute(null);
					closeTab = true;
				}
			}

			// Removal order: publish the close message if requested, renumber the tabs, remove
			// this one, step the selection left, notify, and dispose last.
			if (closeTab)
			{
				if (dispatchThumbnailCloseEvent)
					SybeTra.Mvvm.Messenger.MessageAggregator.Default.Publish(new CloseTabMessage(content, false));

				UpdateTabsIndex(content);
				Tabs.Remove(content);

				if (SelectedIndex > 0)
					--SelectedIndex;

				OnPropertyChanged("Tabs");
				content.Dispose();
			}

			return closeTab;
		}

		private void OnStartUsingApplication(StartUsingApplicationMessage message)
		{
			StartUsingApplication();
		}

		private void OnActivatedApplication(ActivatedApplicationMessage message)
		{
			TrialBarVisibility = Visibility.Collapsed;
			OnPropertyChanged("TrialEndedVisibility");
		}

		/// <summary>
		/// Reacts only for the selected tab. Search follows whichever pane is the only active one;
		/// if both or neither pane is active, the binding is left as it is.
		/// </summary>
		private void OnFileBrowserActive(FileBrowserActiveMessage m)
		{
			ContentViewModel content = m.FileBrowserViewModel.MasterViewModel as ContentViewModel;

			if ((SelectedIndex < Tabs.Count) && (Tabs[SelectedIndex] == content))
			{
				content.RegisterFileBrowser();


				if ((content.LeftFileBrowser != null) && (content.RightFileBrowser != null))
				{
					if (content.LeftFileBrowser.IsActive && !content.RightFileBrowser.IsActive)
						BindSearchToFileBrowser(content.LeftFileBrowser);

					if (!content.LeftFileBrowser.IsActive && content.RightFileBrowser.IsActive)
						BindSearchToFileBrowser(content.RightFileBrowser);
				}			
			}
		}

		/// <summary>
		/// A cursor request from a tab applies only when that tab is selected. Requests from any
		/// other target apply directly.
		/// </summary>
		private void OnChangeCursor(ChangeCursorMessage m)
		{
			if (m.Target is ContentViewModel)
			{
				if (m.Target == Tabs[SelectedIndex])
					Cursor = m.Cursor;
			}
			else
			{
				Cursor = m.Cursor;
			}
		}

		/// <summary>
		/// A disconnect in the selected tab turns search off and restores the default hint text.
		/// </summary>
		private void OnDisconnectSite(DisconnectSiteMessage m)
		{
			FileBrowserViewModel fb = m.Sender as FileBrowserViewModel;
			ContentViewModel content = fb.MasterViewModel as ContentViewModel;

			if ((SelectedIndex < Tabs.Count) && (Tabs[SelectedIndex] == content))
			{
				EnableSearch(null);
			}
		}

		#endregion

		#region Commads Handlers

		/// <summary>
		/// Restores a minimized window and brings it forward. Setting Topmost on and off raises the
		/// window above others without pinning it there. A tab not in Tabs yields index -1, which
		/// the selection handler ignores.
		/// </summary>
		private void SelectViewModel(ContentViewModel content)
		{
			if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
				Application.Current.MainWindow.WindowState = WindowState.Normal;

			//Make app go to the foreground
			Application.Current.MainWindow.Activate();
			Application.Current.MainWindow.Topmost = true;  // important
			Application.Current.MainWindow.Topmost = false; // important
			Application.Current.MainWindow.Focus();         // important

			int tempIndex = Tabs.IndexOf(content);

			this.SelectedIndex = tempIndex;
		}

		private void AddTab()
		{
			ContentViewModel cvm = new ContentViewModel(this.CommandViewModel);
			// Index is the count before the add, so the new tab takes the last position. Selecting
			// it then activates it through the SelectedIndex handler.
			cvm.Index = Tabs.Count;
			Tabs.Add(cvm);
			SelectViewModel(cvm);
			OnPropertyChanged("Tabs");
		}

		private void TabsView_CurrentChanging(object sender, CurrentChangingEventArgs e)
		{
			// Detect if we are changing tabs because the user closes one of them.
			_changed = true;
		}

		/// <summary>
		/// "f" steps forward and "b" steps back, both wrapping. For example, with three tabs,
		/// forward from 2 goes to 0. Any other string keeps the index. After a view change flagged
		/// _changed, the index is only wrapped, not stepped.
		/// </summary>
		private void SwitchTab(string e)
		{
			int tempIndex = SelectedIndex;

			if (e == "f")
			{
				if (!_changed)
					tempIndex++;
				if (tempIndex == Tabs.Count)
					tempIndex = 0;
			}
			
			if (e == "b")
			{
				if (!_changed)
					tempIndex--;
				if (tempIndex < 0)
					tempIndex = Tabs.Count - 1;
			}

			SelectedIndex = tempIndex;
			_changed = false;
		}

		/// <summary>
		/// The new selection is worked out before removal. Closing a tab at or left of the selected
		/// one moves the selection one place left, clamped to 0. For example, selected 2 and
		/// closing 0 gives 1, which is the same tab. The result is applied only if the removal
		/// happened.
		/// </summary>
		private void CloseSpecificTab(ContentViewModel e, bool dispatch)
		{
			int eIndex = Tabs.IndexOf(e);
			int tempIndex = SelectedIndex;

			if (eIndex <= SelectedIndex)
				--tempIndex; //make it go to left tab

			if (eIndex == SelectedIndex)
				if (tempIndex < 0)
					tempIndex = 0;

			if (RemoveContent(e, dispatch))
				this.SelectedIndex = tempIndex;
		}

		private void CloseTabThumbnail(ContentViewModel e)
		{
			// With one tab left, the thumbnail close shuts the main window instead of removing the
			// tab.
			if (Tabs.Count > 1)
				CloseSpecificTab(e, false);
			else
				Application.Current.MainWindow.Close();
		}

		private void CloseTab(ContentViewModel e)
		{
			if (Tabs.Count > 1)
			{
				// A null argument means the selected tab. After a successful removal the selection
				// moves one place left, to no less than 0.
				if (e == null)
				{
					int tempIndex = SelectedIndex;
					ContentViewModel cvm = Tabs[SelectedIndex];

					if (RemoveContent(cvm, true))
					{
						tempIndex--;
						if (tempIndex < 0)
							tempIndex = 0;
						SelectedIndex = tempIndex;
					}
				}
				else
				{
					CloseSpecificTab(e, true);
				}
			}
			else
			{
				Application.Current.MainWindow.Close();
			}
		}

		private void BlockAddTab(MouseEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Runs on window closing with the cancel arguments. When the session is ending, connected
		/// tabs are disconnected without asking. Otherwise, if any tab is transferring, the user is
		/// asked: Yes disconnects and lets the window close, No cancels. With no transfers,
		/// connected tabs are disconnected and closing goes ahead.
		/// </summary>
		private void CloseApplication(System.ComponentModel.CancelEventArgs e)
		{
			bool askForClose = false;

			foreach (ContentViewModel cvm in Tabs)
			{
				if (cvm.Connection != null)
				{
					if (cvm.Connection.FileTransmissionManager.IsTransferring())
						askForClose = true;
				}
			}

			if ((Application.Current.MainWindow as AeroWindow).IsSessionEnding)
			{
				foreach (ContentViewModel groupTabViewModel in Tabs)
				{
					if (groupTabViewModel.IsConnected)
					{
						groupTabViewModel.IsAppClosing = true;
						groupTabViewModel.RightFileBrowser.DisconnectCommand.Execute(null);
					}
				}

				e.Cancel = false;
			}
			else
			{
				if (!(Application.Current.MainWindow as AeroWindow).IsSessionEnding)
				{
					if (askForClose)
					{
						DialogService d = new DialogService();
						d.ShowTaskDialog(FTP.Resources.Local.Strings.messageBox_closeApplicationInstruction,
							"Steed",
							FTP.Resources.Local.Strings.messageBox_closeApplicationText,
							TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
							TaskDialogStandardIcon.Warning,
							(TaskDialogResult res) => {
								if (res == TaskDialogResult.Yes)
								{
									foreach (ContentViewModel groupTabViewModel in Tabs)
									{
										if (groupTabViewModel.IsConnected)
										{
											groupTabViewModel.IsAppClosing = true;
											groupTabViewModel.RightFileBrowser.DisconnectCommand.Execute(null);
										}
									}
									e.Cancel = false;
								}
								else
								{
									e.Cancel = true;
								}
						});
					}
					else
					{
						foreach (ContentViewModel groupTabViewModel in Tabs)
						{
							if (groupTabViewModel.IsConnected)
							{
								groupTabViewModel.IsAppClosing = true;
								groupTabViewModel.RightFileBrowser.DisconnectCommand.Execute(null);
							}
							e.Cancel = false;
						}
					}
				}
				else
				{
					e.Cancel = false;
				}
			}
		}

		/// <summary>
		/// Preferences open as a modal dialog owned by the main window.
		/// </summary>
		private void ShowPreferences()
		{
			var win = new PreferencesWindow
			{
				Owner = Application.Current.MainWindow
			};
			win.ShowDialog();
		}

		/// <summary>
		/// Opens the activation page in the default web browser.
		/// </summary>
		private void ActivateApplication()
		{
			ShellExtensions.OpenWebBrowser("https://shop.example/steed");
		}

		/// <summary>
		/// Takes a 1-based tab number from the shortcut, so "1" selects index 0. Numbers past the
		/// last tab are ignored. int.Parse throws a FormatException on text that is not a number.
		/// </summary>
		private void GoToTab(string tabNumber)
		{
			int index = int.Parse(tabNumber) - 1;

			if (index <= Tabs.Count - 1)
			{
				SelectedIndex = index;
			}	
		}

		private void GoToLastTab()
		{
			// With a single tab nothing changes, since that tab is already the last one.
			if (Tabs.Count > 1)
			{
				SelectedIndex = Tabs.Count - 1;
			}
		}

		#endregion

	}
}
