using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Amazon.EC2;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Commands;
using Amazon.Scvmm.ViewModel.Interfaces;
using Amazon.Scvmm.ViewModel.Objects;
using Amazon.Scvmm.ViewModel.Properties;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Practices.ServiceLocation;

namespace Amazon.Scvmm.ViewModel.Regions
{
    ///<summary>
    /// Represents a View Model that works with a Ec2 Region data model.
    /// It patterns on the MVVM patterns where in all state changes from the View affect an update to the View Model.
    /// The View Model exposes the data from the data model that is of concern to the view.
    /// This View Model objects exposes collections of instances in a particular region
    ///</summary>
    public class RegionalInstanceViewModel : ViewModelBase, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// All injected dependencies are required; the constructor throws ArgumentNullException for
        /// any null one.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IEC2Region _ec2Region;
        private bool _isBusy;
        private string _viewModelState;
        private string _fetchErrorMessage;

        private readonly Lazy<NamedRelayCommand> _startInstancesCommand;
        private readonly Lazy<NamedRelayCommand> _stopInstancesCommand;
        private readonly Lazy<NamedRelayCommand> _terminateInstancesCommand;
        private readonly Lazy<NamedRelayCommand> _rebootInstancesCommand;
        private readonly Lazy<NamedRelayCommand> _connectToInstanceCommand;

        private readonly Lazy<RelayCommand<SelectionChangedEventArgs>> _updateSelectedInstances;

        private readonly IRemoteDesktopCaller _rdpCaller;
        private readonly IDispatcher _uiDispatcher;
        private readonly ICacheConfiguration _cacheConfiguration;
        #endregion Private Variables

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionalInstanceViewModel"/> class.
        /// </summary>
        /// <param name="logger">Logger object.</param>
        /// <param name="ec2Region">Object that encasulates all the data operations vis-a-vis to the services of a Region</param>
        /// <param name="rdpCaller">Object to make a call to open sessions on a remote box.</param>
        /// <param name="uiDispatcher">
        /// Dispatcher to use to submit actions to the UI thread.
        /// </param>
        /// <param name="cacheConfiguration">
        /// Indicates how often to expire cached data.
        /// </param>
        public RegionalInstanceViewModel(ILogger logger, IEC2Region ec2Region, IRemoteDesktopCaller rdpCaller, IDispatcher uiDispatcher, ICacheConfiguration cacheConfiguration)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (ec2Region == null)
            {
                throw new ArgumentNullException("ec2Region");
            }

            if (rdpCaller == null)
            {
                throw new ArgumentNullException("rdpCaller");
            }

            if (uiDispatcher == null)
            {
                throw new ArgumentNullException("uiDispatcher");
            }

            if (cacheConfiguration == null)
            {
                throw new ArgumentNullException("cacheConfiguration");
            }

            _logger = logger;
            _ec2Region = ec2Region;
            _rdpCaller = rdpCaller;
            _uiDispatcher = uiDispatcher;
            _isBusy = false;
            _cacheConfiguration = cacheConfiguration;
            // This subscription is removed in Dispose. If Dispose is not called, the cache
            // configuration keeps this view model reachable.
            _cacheConfiguration.OnCacheRefresh += OnCacheRefresh;

            // Each command is built lazily on its first binding. This lets the constructor finish
            // wiring the fields before any CanExecute delegate can run.
            _startInstancesCommand = new Lazy<NamedRelayCommand>(() =>
                                                                 new NamedRelayCommand(Resources.RegionalInstanceViewModel_StartSelectedInstancesCommand, OnExecuteStartSelectedInstances, OnCanExecuteStartSelectedInstances));
            _stopInstancesCommand = new Lazy<NamedRelayCommand>(() =>
                                                                new NamedRelayCommand(Resources.RegionalInstanceViewModel_StopSelectedInstancesCommand, OnExecuteStopSelectedInstances, OnCanExecuteStopSelectedInstances));
            _terminateInstancesCommand = new Lazy<NamedRelayCommand>(() =>
                                                                     new NamedRelayCommand(Resources.RegionalInstanceViewModel_TerminateSelectedInstancesCommand, OnExecuteTerminateSelectedInstances, OnCanExecuteTerminateSelectedInstances));
            _rebootInstancesCommand = new Lazy<NamedRelayCommand>(() =>
                                                                  new NamedRelayCommand(Resources.RegionalInstanceViewModel_RebootSelectedInstancesCommand, OnExecuteRebootSelectedInstances, OnCanExecuteRebootSelectedInstances));
            _connectToInstanceCommand = new Lazy<NamedRelayCommand>(() =>
                                                                    new NamedRelayCommand(Resources.RegionalInstanceViewModel_ConnectToSelectedInstanceCommand, OnExecuteConnectToSelectedInstance, OnCanExecuteConnectToSelectedInstances));

            _updateSelectedInstances = new Lazy<RelayCommand<SelectionChangedEventArgs>>(() =>
                                                                                         new RelayCommand<SelectionChangedEventArgs>(OnExecuteUpdateSelectedInstances));

            RegionalInstanceViewModelState = Resources.RegionalInstanceViewModel_Initializing_State;
            Instances = new ObservableCollection<InstanceViewModel>();
            SelectedInstances = new ObservableCollection<InstanceViewModel>();
            // Loading starts inside the constructor as a fire-and-forget async void call, so the
            // collections and the state text above must exist before this line. The method's first
            // await can return control to the caller before any instances arrive.
            GetAllInstancesInRegionAsync();
        }

        private void OnCacheRefresh(object sender, EventArgs e)
        {
            // The cast assumes the instance operations object also implements IRefreshableCache.
            // If it does not, the event handler throws InvalidCastException.
            var instances = (IRefreshableCache)_ec2Region.EC2InstanceOperations;
            instances.OnCacheRefresh();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            private set
            {
                Set(ref _isBusy, value, "IsBusy");
            }
        }

        /// <summary>
        /// Gets or sets the state that the view model is currently in.
        /// Setting this property automatically causes any data binding clients to have its values refreshed.
        /// </summary>
        public string RegionalInstanceViewModelState
        {
            get
            {
                return _viewModelState;
            }

            private set
            {
                Set(ref _viewModelState, value, "RegionalInstanceViewModelState");
            }
        }

        /// <summary>
        /// Gets the All Ec2 Instances in a Region.
        /// </summary>
        public ObservableCollection<InstanceViewModel> Instances
        {
            get; private set;
        }

        /// <summary>
        /// Gets the Selected Instances collection.
        /// </summary>
        public ObservableCollection<InstanceViewModel> SelectedInstances { get; private set; }

        /// <summary>
        /// Gets the Command to fire when selection of instances has changed.
        /// Example would be when a user selects multiple instances by pressing ctrl or shift key while clicking on instances
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> UpdateSelectedInstances
        {
            get
            {
                return _updateSelectedInstances.Value;
            }
        }

        /// <summary>
        /// Gets the Command to fire for Starting of instances.
        /// </summary>
        public NamedRelayCommand StartSelectedInstancesCommand
        {
            get
            {
                return _startInstancesCommand.Value;
            }
        }

        /// <summary>
        /// Gets the Command to fire for Stopping of instances.
        /// </summary>
        public NamedRelayCommand StopSelectedInstancesCommand
        {
            get
            {
                return _stopInstancesCommand.Value;
            }
        }

        /// <summary>
        /// Gets the Command to fire for terminating of instances.
        /// </summary>
        public NamedRelayCommand TerminateSelectedInstancesCommand
        {
            get
            {
                return _terminateInstancesCommand.Value;
            }
        }


        /// <summary>
        /// Gets the Command to fire for rebooting of instances.
        /// </summary>
        public NamedRelayCommand RebootSelectedInstancesCommand
        {
            get
            {
                return _rebootInstancesCommand.Value;
            }
        }

        /// <summary>
        /// Gets the Command to fire for connecting to instance using Remote desktop.
        /// </summary>
        public NamedRelayCommand ConnectToSelectedInstanceCommand
        {
            get
            {
                return _connectToInstanceCommand.Value;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the event when a property changed notification arrives from an InstanceViewModel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnInstanceViewModelPropertyChange(object sender, PropertyChangedEventArgs eventArgs)
        {
            var instanceViewModel = sender as InstanceViewModel;
            if (instanceViewModel != null && eventArgs != null)
            {
                // Only IsSelected changes keep SelectedInstances in sync. This is a second path
                // besides the grid's SelectionChanged command, and the Contains checks keep it
                // from adding duplicates.
                if (eventArgs.PropertyName == "IsSelected")
                {
                    UpdateInstanceSelectionState(instanceViewModel);
                }
            }
        }

        /// <summary>
        /// Updates the <see cref="InstanceViewModel.IsSelected"/> state in the <see cref="SelectedInstances"/> collection.
        /// </summary>
        /// <param name="instance">Instance, whose state has changed</param>
        private void UpdateInstanceSelectionState(InstanceViewModel instance)
        {
            if( instance.IsSelected )
            {
                if( ! SelectedInstances.Contains(instance) )
                {
                     SelectedInstances.Add(instance);
                }
            }
            else
            {
                if (SelectedInstances.Contains(instance))
                {
                    SelectedInstances.Remove(instance);
                }
            }
        }

        /// <summary>
        /// Calls on the Ec2 Region to execute the starting of instances
        /// </summary>
        private async void OnExecuteStartSelectedInstances()
        {
            // The query is deferred, so the selection is read when the operation enumerates it,
            // not at the moment the command fires. Any selection change made before that point is
            // included.
            var instancesToStart = SelectedInstances.Select(inst => inst.InstanceId);

            try
            {
                // Only Ec2AddInException is caught. Because this is async void, any other
                // exception escapes to the synchronization context.
                await _ec2Region.EC2InstanceOperations.StartEC2InstancesAsync(instancesToStart, System.Threading.CancellationToken.None);
            }
            catch (Ec2AddInException ex)
            {
                // This is the notification handling mechanism
                // The model signals this in the form of a notification (typically an exception) rather than
                // having to deal with return types and type overloading
                _logger.Error(string.Format("Could not start instances. Notification pushed by model. Message={0}", ex.Message));
            }
        }

        /// <summary>
        /// Determines if the command to execute the start of instances can be executed.
        /// Used by the UI-Layering component to trigger a CanExecute evaluation of the <see cref="OnCanExecuteStartSelectedInstances"/> method.
        /// </summary>
        /// <returns>
        /// <c>True</c> if Starting of instances can be carried out; otherwise <c>False</c>
        /// </returns>
        private bool OnCanExecuteStartSelectedInstances()
        {
            return _ec2Region.EC2InstanceOperations.CanStart(SelectedInstances.Select(c => c.InstanceId));
        }


        /// <summary>
        /// Calls on the Ec2 Region to execute the stopping of instances
        /// </summary>
        private async void OnExecuteStopSelectedInstances()
        {
            var instancesToStop = SelectedInstances.Select(inst => inst.InstanceId);
            try
            {
                await _ec2Region.EC2InstanceOperations.StopEC2InstancesAsync(instancesToStop, System.Threading.CancellationToken.None);
            }
            catch (Ec2AddInException ex)
            {
                // This is the notification handling mechanism
                // The model signals this in the form of a notification (typically an exception) rather than
                // having to deal with return types and type overloading
                _logger.Error(string.Format("Could not stop instances. Notification pushed by model. Exception Message={0}", ex.Message));
            }
        }

        /// <summary>
        /// Determines if the command to execute the Stopping of instances can be executed.
        /// Used by the UI-Layering component to trigger a CanExecute evaluation of the <see cref="OnCanExecuteStopSelectedInstances"/> method.
        /// </summary>
        /// <returns>
        /// <c>True</c> if Stopping of instances can be carried out; otherwise <c>False</c>
        /// </returns>
        private bool OnCanExecuteStopSelectedInstances()
        {
            return _ec2Region.EC2InstanceOperations.CanStop(SelectedInstances.Select(c => c.InstanceId));
        }



        /// <summary>
        /// Calls on the Ec2 Region to execute the termination of instances
        /// </summary>
        private async void OnExecuteTerminateSelectedInstances()
        {
            var instancesToTerminate = SelectedInstances.Select(inst => inst.InstanceId);
            try
            {
                await _ec2Region.EC2InstanceOperations.TerminateEC2InstancesAsync(instancesToTerminate, System.Threading.CancellationToken.None);
            }
            catch (Ec2AddInException ex)
            {
                // This is the notification handling mechanism
                // The model signals this in the form of a notification (typically an exception) rather than
                // having to deal with return types and type overloading
                _logger.Error(string.Format("Could not terminate instances. Notification pushed by model. Exception Message={0}", ex.Message));
            }
        }

        /// <summary>
        /// Determines if the command to execute the Termination of instances can be executed.
        /// Used by the UI-Layering component to trigger a CanExecute evaluation of the <see cref="OnCanExecuteTerminateSelectedInstances"/> method.
        /// </summary>
        /// <returns>
        /// <c>True</c> if Termination of instances can be carried out; otherwise <c>False</c>
        /// </returns>
        private bool OnCanExecuteTerminateSelectedInstances()
        {
            return _ec2Region.EC2InstanceOperations.CanTerminate(SelectedInstances.Select(c => c.InstanceId));
        }

        /// <summary>
        /// Calls on the Ec2 Region to execute the rebooting of instances
        /// </summary>
        private async void OnExecuteRebootSelectedInstances()
        {
            var instancesToReboot = SelectedInstances.Select(inst => inst.InstanceId);
            try
            {
                await _ec2Region.EC2InstanceOperations.RebootEC2InstancesAsync(instancesToReboot, System.Threading.CancellationToken.None);
            }
            catch (Ec2AddInException ex)
            {
                // This is the notification handling mechanism
                // The model signals this in the form of a notification (typically an exception) rather than
                // having to deal with return types and type overloading
                _logger.Error(string.Format("Could not reboot instances. Notification pushed by model. Exception Message={0}", ex.Message));
            }
        }

        /// <summary>
        /// Determines if the command to execute the rebooting of instances can be executed.
        /// Used by the UI-Layering component to trigger a CanExecute evaluation of the <see cref="OnCanExecuteRebootSelectedInstances"/> method.
        /// </summary>
        /// <returns>
        /// <c>True</c> if Rebooting of instances can be carried out; otherwise <c>False</c>
        /// </returns>
        private bool OnCanExecuteRebootSelectedInstances()
        {
            return _ec2Region.EC2InstanceOperations.CanReboot(SelectedInstances.Select(c => c.InstanceId));
        }

        /// <summary>
        /// Executes launching of Remote Desktop Client to get a remote Desktop session to a running Windows instance
        /// </summary>
        private void OnExecuteConnectToSelectedInstance()
        {
            // The command's CanExecute requires exactly one selected Windows instance with a
            // public IP address. These checks only guard calls that bypass CanExecute, and they
            // log at info level instead of throwing.
            var instanceShouldBeRunning = SelectedInstances.FirstOrDefault();
            if (instanceShouldBeRunning != null)
            {
                if (!string.IsNullOrWhiteSpace(instanceShouldBeRunning.PublicIpAddress))
                {
                    try
                    {
                        _rdpCaller.CallRemoteDesktop(instanceShouldBeRunning.PublicIpAddress);
                    }
                    catch (Ec2AddInException)
                    {
                        // This is the notification handling mechanism
                        // The model signals this in the form of a notification (typically an exception) rather than
                        // having to deal with return types and type overloading
                        // Ignored as it is already logged by the model
                    }
                }
                else
                {
                    _logger.InfoFormat(CultureInfo.InvariantCulture,
                                 "Empty or null IP address, should not have passed earlier validation.");
                }
            }
            else
            {
                _logger.InfoFormat(CultureInfo.InvariantCulture,
                                   "No instances selected, should not have passed earlier validation.");
            }
        }

        /// <summary>
        /// Determines if the command to execute the connection of a client to a remote instance can be executed.
        /// Used by the UI-Layering component to trigger a CanExecute evaluation of the <see cref="OnCanExecuteConnectToSelectedInstances"/> method.
        /// </summary>
        /// <returns>
        /// <c>True</c> if the launch of the Remote Desktop Client to open up the session to the remote instance can go through; otherwise <c>False</c>
        /// </returns>
        private bool OnCanExecuteConnectToSelectedInstances()
        {
            bool canConnect = false;

            // Connecting is allowed only with a single selection. Zero instances or two or more
            // selected instances both return false.
            if (SelectedInstances.Count == 1)
            {
                InstanceViewModel instanceShouldBeRunning = SelectedInstances.FirstOrDefault();
                if (instanceShouldBeRunning != null)
                {
                    // Instances on any platform other than Windows, including those with no
                    // platform value, cannot be connected to.
                    if (instanceShouldBeRunning.Platform == PlatformValues.Windows.Value)
                    {
                        if (!string.IsNullOrWhiteSpace(instanceShouldBeRunning.PublicIpAddress))
                        {
                            canConnect = true;
                        }
                    }
                }
            }

            return canConnect;
        }

        /// <summary>
        /// Updates the observable collection of Instance View Models that represents the instances that the user has selected.
        /// </summary>
        /// <param name="eventArgs">Selection Changed event args describing which instances have been newly added and which no longer have been selected.</param>
        private void OnExecuteUpdateSelectedInstances(SelectionChangedEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                // Removals are applied before additions, so an item that appears in both lists of
                // one event ends up selected.
                if (eventArgs.RemovedItems.Count > 0)
                {
                    IEnumerable<InstanceViewModel> instancesRemoved = eventArgs.RemovedItems.Cast<InstanceViewModel>();
                    if (instancesRemoved != null)
                    {
                        foreach (var eachInstance in instancesRemoved)
                        {
                            // The removed instance is collapsed even when it was not in
                            // SelectedInstances, since Remove on a missing item just returns
                            // false.
                            SelectedInstances.Remove(eachInstance);
                            eachInstance.IsExpanded = false;
                        }
                    }
                }

                if (eventArgs.AddedItems.Count > 0)
                {
                    IEnumerable<InstanceViewModel> instancesAdded = eventArgs.AddedItems.Cast<InstanceViewModel>();
                    if (instancesAdded != null)
                    {
                        foreach (var eachInstance in instancesAdded)
                        {
                            // Added without checking Contains, unlike
                            // UpdateInstanceSelectionState. If an IsSelected change has already
                            // added this instance, the selection can hold it twice.
                            SelectedInstances.Add(eachInstance);
                        }
                    }
                }
            }

            // A lone selection is expanded to show its details. With several selected, none is
            // expanded here, though earlier expansions remain unless their items were deselected.
            if(SelectedInstances.Count == 1)
            {
                SelectedInstances.First().IsExpanded = true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Executes an operation on the UI Thread.
        /// </summary>
        /// <param name="uiOperation">An anonymous delegate or an delegate (which encapsulates a method) representing the operation to execute on the UI thread.</param>
        /// <param name="args">Zero or more arguments that are passed in to the method that is encapsulated within the uiOperation parameter.</param>
        private void RunOperationOnUiThread(Delegate uiOperation, params object[] args)
        {
            // BeginInvokeAsync queues the delegate, so callers continue before the UI operation
            // has run. The args must match the delegate's parameters, which is why each call wraps
            // them in a typed delegate.
            _uiDispatcher.BeginInvokeAsync(uiOperation, args);
        }

        /// <summary>
        /// Creates a view model associated with an Instance.
        /// </summary>
        /// <param name="ec2Instance">Ec2 instance data model object</param>
        /// <returns>An instance view model encapsulating the Ec2 instance model object</returns>
        private InstanceViewModel CreateInstanceViewModel(IEC2Instance ec2Instance)
        {
            var instanceViewModel = new InstanceViewModel(ec2Instance);
            // The handler is removed in CleanUpInstanceViewModelCollections, which walks
            // Instances. Any view model created here has to be added to Instances so that it gets
            // unsubscribed and disposed.
            instanceViewModel.PropertyChanged += OnInstanceViewModelPropertyChange;
            return instanceViewModel;
        }

        private delegate void InstanceCollectionUpdate(IEnumerable<IEC2Instance> instancesUpdate);
        private delegate void ToggleBusyState(bool isBusy);

        /// <summary>
        /// Gets All the Ec2 Instances in Current Region
        /// </summary>
        private async void GetAllInstancesInRegionAsync()
        {
            // The busy flag is set through the dispatcher, while the state text on the next line
            // is set directly on the calling thread. The two changes can therefore reach the view
            // in either order.
            RunOperationOnUiThread(new ToggleBusyState(UpdateIsBusy), new object[] { true });
            RegionalInstanceViewModelState = Resources.RegionalInstanceViewModel_RetrievingInstances_State;
            IEnumerable<IEC2Instance> ec2Instances = null;

            try
            {
                ec2Instances = await _ec2Region.EC2InstanceOperations.GetAllEC2InstancesAsync(System.Threading.CancellationToken.None);
            }
            catch (InvalidSdkProfileException ex)
            {
                var addInSettings = ServiceLocator.Current.GetInstance<AddInSettingsViewModel>();
                if (addInSettings.NeedSettings)
                {
                    _logger.WarnFormat(CultureInfo.InvariantCulture, "The add-in settings haven't been specified for the profile '{0}'", ex.ProfileName);
                }
                else
                {
                    _logger.ErrorFormat(CultureInfo.InvariantCulture, "The SDK profile '{0}' doesn't exist in the SDK store, need to set it using the add-in settings", ex.ProfileName);
                    // The profile is missing even though settings are not marked as needed, so the
                    // stored settings are cleared. NeedSettings then prompts for them again.
                    addInSettings.ClearSettings.Execute(null);
                }

                // A null result lets the UI-thread update show the fetch error state and clear
                // IsBusy, and the creation subscription below still takes place.
                ec2Instances = null;
            }
            catch (Ec2AddInException ex)
            {
                // This is the notification handling mechanism
                // The model signals this in the form of a notification (typically an exception) rather than
                // having to deal with return types and type overloading
                var errorMessage = string.Format("Could not retrieve instances in region. Exception Message={0}", ex.Message);
                _logger.Error(errorMessage);
                _fetchErrorMessage = ex.Message;
                // A null result is the signal the UI-thread update reads as a fetch error. It is
                // kept distinct from an empty sequence, which means the region has no instances.
                ec2Instances = null;
            }
            // Marshalled to the UI thread because Instances is an ObservableCollection bound to
            // the view. The same update also clears IsBusy, so every path that reaches this line
            // ends the busy state.
            RunOperationOnUiThread(new InstanceCollectionUpdate(UpdateInstancePropertyWithNewInstanceModels), new object[] { ec2Instances });
            // The creation handler is subscribed only after the first load has queued its update.
            // Instances pushed from then on go through the same UI-thread path. Each call of this
            // method adds another subscription, and Dispose removes only one.
            _ec2Region.EC2InstanceOperations.OnCreateEC2Instance += EC2InstanceOperationsOnCreateEC2Instance;
        }

        /// <summary>
        /// Event handler that is called when notifications are pushed from the model to the view model.
        /// </summary>
        /// <param name="sender">Model sending the notification</param>
        /// <param name="e">Incoming event arguments</param>
        private void EC2InstanceOperationsOnCreateEC2Instance(object sender, IEnumerable<IEC2Instance> e)
        {
            RunOperationOnUiThread(new InstanceCollectionUpdate(UpdateInstancePropertyWithNewInstanceModels), new object[] { e });
        }

        private void UpdateIsBusy(bool isBusy)
        {
            IsBusy = isBusy;
        }

        /// <summary>
        /// Updates the Instance ViewModel properties on the current instance of the class with new Instance Model Objects
        /// </summary>
        /// <param name="instancesUpdate">Incoming Instances from the Model</param>
        private void UpdateInstancePropertyWithNewInstanceModels(IEnumerable<IEC2Instance> instancesUpdate)
        {
            if (instancesUpdate == null)
            {
                RegionalInstanceViewModelState = string.Format(CultureInfo.CurrentCulture, Resources.RegionalInstanceViewModel_InstancesFetchError_State, _fetchErrorMessage);
            }
            else
            {
                // Instances are only ever appended here, never cleared or matched by id. Each
                // batch from the load or from a creation notification adds new view models to the
                // ones already in the list.
                if (instancesUpdate.Any())
                {
                    foreach (IEC2Instance instanceInRegion in instancesUpdate)
                    {
                        Instances.Add(CreateInstanceViewModel(instanceInRegion));
                    }
                    // Add already raises collection notifications. This extra property
                    // notification makes bindings to the Instances property itself re-read it.
                    RaisePropertyChanged("Instances");
                    RegionalInstanceViewModelState = string.Format(CultureInfo.CurrentCulture, Resources.RegionalInstanceViewModel_InstancesLoaded_State, Instances.Count, _ec2Region.RegionEndpoint.DisplayName);
                }
                else
                {
                    RegionalInstanceViewModelState = string.Format(CultureInfo.CurrentCulture, Resources.RegionalInstanceViewModel_InstancesEmpty_State, _ec2Region.RegionEndpoint.DisplayName);
                }
            }

            // Set directly rather than through UpdateIsBusy, because this method already runs on
            // the UI thread.
            IsBusy = false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// IDisposable.Dispose Implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The class has no finalizer shown here. The call keeps the standard dispose pattern
            // in case a derived class adds one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The "real" Dispose implementation
        ///   Performs necessary clean up on Event handlers of available Instances
        /// </summary>
        /// <param name="disposing">Indicates using dispose pattern</param>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Call to Cleanup is to keep on par with super class implementation.")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Instance view models are unsubscribed and disposed before the model events are
                // detached. After this call the collections still hold the disposed objects.
                CleanUpInstanceViewModelCollections();
                _ec2Region.EC2InstanceOperations.OnCreateEC2Instance -= EC2InstanceOperationsOnCreateEC2Instance;
                _cacheConfiguration.OnCacheRefresh -= OnCacheRefresh;
                // The cache configuration is resolved for this view model alone, so its refresh
                // timer stops with it.
                var disposableCache = _cacheConfiguration as IDisposable;
                if (disposableCache != null)
                {
                    disposableCache.Dispose();
                }
                // Cleanup is the MVVM Light ViewModelBase cleanup, called last once this class has
                // released its own subscriptions.
                Cleanup();
            }
        }

        /// <summary>
        /// Performs removal of event subscriptions related to Instance View Models in cached collection,
        /// performs any clean up on these instances, and also on the view model themselves.
        /// </summary>
        private void CleanUpInstanceViewModelCollections()
        {
            foreach (InstanceViewModel instance in Instances)
            {
                instance.PropertyChanged -= OnInstanceViewModelPropertyChange;
                instance.Dispose();
            }

        }
        #endregion
    }
}
