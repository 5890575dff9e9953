namespace Amazon.Scvmm.ViewModel.Ec2
{
    using Amazon.Scvmm.Model.Interfaces;
    using Amazon.Scvmm.ViewModel.Objects;
    using Amazon.Scvmm.ViewModel.Updates;
    using Amazon.Scvmm.Tools.Utilities.Logging;
    using Amazon.Scvmm.Tools.Utilities.Exceptions;
    using GalaSoft.MvvmLight;
    using Microsoft.Practices.ServiceLocation;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Depending on AWS Credentials, list Regions / Model for Region 
    /// (List of VPC Instances)
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public class RootEc2ViewModel : ViewModelBase, IDisposable
    {
        private ILogger _logger = null;
        private Ec2RegionViewModel _ec2RegionViewModel = null;
        private RegionEndpoint _selectedRegionEndpoint = null;
        private ActionConfirmationViewModel _confirmationPromptViewModel = null;
        private AddInSettingsViewModel _addInSettingsViewModel = null;
        private IAwsRegions _awsRegions = null;
        // Region changes and credential changes replace the region fields one at a time.
        private readonly object _regionLock = new object();

        public RootEc2ViewModel(ILogger logger, AddInSettingsViewModel addInSettingsViewModel, IAwsRegions awsRegions)
        {
            if (logger == null) { throw new ArgumentNullException("logger"); }
            if (addInSettingsViewModel == null) { throw new ArgumentNullException("addInSettingsViewModel"); }
            if (awsRegions == null) { throw new ArgumentNullException("awsRegions"); }

            this._awsRegions = awsRegions;

            this._addInSettingsViewModel = addInSettingsViewModel;
            this._addInSettingsViewModel.AddInCredentialsChanged += OnAddInCredentialsChanged;
            this._logger = logger;


            if (this.AddinSettings.HasSettings)
            {
                try
                {
                    // Store an end-point representation of the Default Region
                    this._selectedRegionEndpoint = RegionEndpoint.GetBySystemName(this.AddinSettings.DefaultRegion);
                }
                catch (Exception ex)
                {
                    _logger.WarnFormat(CultureInfo.InvariantCulture, "The default region specified in the add-in settings ({0}) cannot be used: {1}", this.AddinSettings.DefaultRegion, ex.Message);
                    // fallback to us-east-1, which the default region view model is then built for
                    this._selectedRegionEndpoint = RegionEndpoint.USEast1;
                    this.AddinSettings.DefaultRegion = this._selectedRegionEndpoint.SystemName;
                }
            }

            try
            {
                // https://github.com/aws/aws-sdk-net/blob/master/sdk/src/Core/Amazon.Runtime/RegionEndpoint.cs
                Task<IEnumerable<RegionEndpoint>> awsRegionListTask = this._awsRegions.GetAllAwsRegionsAsync();

                // Blocks the calling thread until the region list arrives, so construction is
                // synchronous. A faulted task surfaces here as an AggregateException, which the
                // Ec2AddInException catch below does not match, so it propagates unlogged.
                awsRegionListTask.Wait();

                IEnumerable<RegionEndpoint> awsRegionList = awsRegionListTask.Result;

                // An empty region list is treated as fatal. It is logged and rethrown, so the view
                // model is never constructed without regions.
                if (!awsRegionList.Any())
                {
                    throw new Ec2AddInException("There are no AWS regions available for the user");
                }

                AwsRegions = new ObservableCollection<RegionEndpoint>(awsRegionList);
            }
            catch
                (Ec2AddInException ex)
            {
                _logger.Error("Ec2AddInException throw when getting AWS region information", ex);
                throw;
            }

            // This runs after AwsRegions is filled, because creating the default region view model
            // also sets SelectedRegionEndpoint and raises its change notification.
            if (this.AddinSettings.HasSettings)
            {
                // If the add in settings are defined - create the regions view model
                // AwsRegions property -- MainWindow -- OnRegionChangedAsync()
                CreateDefaultEC2RegionViewModel();
            }
        }

        /// <summary>
        /// Gets or sets the AWS regions.
        /// </summary>
        /// <value>
        /// The AWS regions.
        /// </value>
        public ObservableCollection<RegionEndpoint> AwsRegions
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the addin settings.
        /// </summary>
        /// <value>
        /// The addin settings.
        /// </value>
        public AddInSettingsViewModel AddinSettings
        {
            get { return this._addInSettingsViewModel; }
        }

        /// <summary>
        /// Gets the addin updates.
        /// </summary>
        /// <value>
        /// The addin updates.
        /// </value>
        public AddinUpdatesViewModel AddinUpdates
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddinUpdatesViewModel>();
            }
        }

        /// <summary>
        /// Gets or sets the selected region endpoint.
        /// </summary>
        /// <value>
        /// The selected region endpoint.
        /// </value>
        public RegionEndpoint SelectedRegionEndpoint
        {
            get
            {
                return this._selectedRegionEndpoint;
            }
            set
            {
                // The setter never stores the value directly. Without add-in settings the
                // assignment is ignored. Otherwise the backing field is updated inside
                // OnRegionChangedAsync, on a thread-pool thread, and the returned task is not
                // awaited.
                if (AddinSettings.HasSettings)
                {
                    this.OnRegionChangedAsync(value, CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Gets the ec2 region view model.
        /// </summary>
        /// <value>
        /// The ec2 region view model.
        /// </value>
        public Ec2RegionViewModel SelectedRegion
        {
            get
            {
                return this._ec2RegionViewModel;
            }

            private set
            {
                if (this._ec2RegionViewModel != null)
                {
                    // A different non-null region, or null, disposes the current view model before
                    // replacing it. Assigning a view model for the same RegionSystemName is
                    // ignored, and the new instance is not disposed.
                    if (value == null || this._ec2RegionViewModel.RegionSystemName != value.RegionSystemName)
                    {
                        this._ec2RegionViewModel.Dispose();
                        this._ec2RegionViewModel = value;
                        this.RaisePropertyChanged("SelectedRegion");
                    } 
                } 
                else
                {
                    // When no view model is held, any non-null value is stored and announced.
                    // Assigning null to null raises nothing.
                    if (value != this._ec2RegionViewModel)
                    {
                        this._ec2RegionViewModel = value;
                        this.RaisePropertyChanged("SelectedRegion");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the confirmation prompt.
        /// </summary>
        /// <value>
        /// The confirmation prompt.
        /// </value>
        public ActionConfirmationViewModel ActionConfirmation
        {
            get
            {
                return this._confirmationPromptViewModel;
            }
            set
            {
                if (value != this._confirmationPromptViewModel)
                {
                    this._confirmationPromptViewModel = value;
                    this.RaisePropertyChanged("ActionConfirmation");
                    // ActionConfirmationPromptActive is derived from this field, so its
                    // notification must be raised whenever the prompt changes.
                    this.RaisePropertyChanged("ActionConfirmationPromptActive");
                }
            }
        }

        /// <summary>
        /// Determines whether [is action confirmation prompt active].
        /// </summary>
        /// <returns></returns>
        public bool ActionConfirmationPromptActive
        {
            get
            {
                return this._confirmationPromptViewModel != null;
            }
        }


        /// <summary>
        /// Handles the <see cref="E:CredentialsChanged" /> event.
        /// If Selected Region is not modified -- then do a Manual refresh first link
        /// If the original Region is NA -- GetEC2 Regions
        /// 1. Get all possible regions.
        /// 2. Create the Default EC2 Region view model
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="empty">The empty.</param>
        private async void OnAddInCredentialsChanged(object sender, EventArgs empty)
        {
            // The region fetch is started before the old view model is torn down, so it overlaps
            // with creating the replacement and is awaited afterwards.
            Task<IEnumerable<RegionEndpoint>> awsRegionListTask = this._awsRegions.GetAllAwsRegionsAsync();

            lock (_regionLock)
            {
                // Create a new region view model
                if (this._ec2RegionViewModel != null)
                {
                    // Release handles to previous Ec2RegionViewModel
                    this._ec2RegionViewModel.Dispose();
                    // The field is cleared directly rather than through SelectedRegion. This way the
                    // disposed instance is not disposed a second time when the setter runs in
                    // CreateDefaultEC2RegionViewModel.
                    this._ec2RegionViewModel= null;
                }

                // Create a new region view model using the new users credentials
                this.CreateDefaultEC2RegionViewModel();
            }

            // This is an async void handler. Exceptions thrown after this point, or thrown by
            // CreateDefaultEC2RegionViewModel, are not returned to the event raiser.
            await awsRegionListTask;
            RegionEndpoint defaultRegion = null;
            {
                // The existing collection is updated in place rather than replaced, so bindings
                // keep the same ObservableCollection instance. For example, if the current list is
                // {A, B} and the fetched list is {B, C}, then C is added and A is removed.
                Dictionary<string, RegionEndpoint> awsRegions = this.AwsRegions.ToDictionary(r => r.SystemName);
                foreach (RegionEndpoint region in awsRegionListTask.Result)
                {
                    if (!awsRegions.ContainsKey(region.SystemName))
                    {
                        this.AwsRegions.Add(region);
                    }

                    awsRegions.Remove(region.SystemName);

                    // The first fetched region is the fallback. A region matching the settings'
                    // DefaultRegion overrides it. If the fetched list is empty, defaultRegion
                    // stays null and the selection is kept.
                    if (defaultRegion == null || region.SystemName == this.AddinSettings.DefaultRegion)
                    {
                        defaultRegion = region;
                    }
                }
                foreach (RegionEndpoint removedRegion in awsRegions.Values)
                {
                    this.AwsRegions.Remove(removedRegion);
                }
            }

            // NOTE: Setting the internal variable to avoid recreating the Region View Model
            lock (_regionLock)
            {
                if (defaultRegion != null && this.SelectedRegionEndpoint.SystemName != defaultRegion.SystemName)
                {
                    this._selectedRegionEndpoint = defaultRegion;
                    this.RaisePropertyChanged("SelectedRegionEndpoint");
                }
            }
        }

        /// <summary>
        /// Creates the default Ec2 region view model.
        /// </summary>
        /// <exception cref="Ec2AddInException"></exception>
        private void CreateDefaultEC2RegionViewModel()
        {
            _logger.InfoFormat(CultureInfo.InvariantCulture, "The default region is '{0}'", this.AddinSettings.DefaultRegion);
            Ec2RegionViewModel defaultRegionVM = null;
            defaultRegionVM = this.CreateEC2RegionViewModel(this.AddinSettings.DefaultRegion);
            if (defaultRegionVM != null)
            {
                this.SelectedRegion = defaultRegionVM;
                _logger.Info("Created default Ec2RegionViewModel");
                // GetBySystemName runs after SelectedRegion has been replaced. If DefaultRegion
                // cannot be resolved here, the exception escapes with the new region view model
                // already in place.
                this._selectedRegionEndpoint = RegionEndpoint.GetBySystemName(this.AddinSettings.DefaultRegion);
                this.RaisePropertyChanged("SelectedRegionEndpoint");
            }
            else
            {
                _logger.ErrorFormat(CultureInfo.InvariantCulture, "Failed to create default Ec2RegionViewModel");
                // User credentials changed -- Exception will be handled by the UI Layer
                throw new Ec2AddInException("Failed to create Ec2RegionViewModel");
            }
        }
        
        /// <summary>
        /// Creates the ec2 region view model.
        /// </summary>
        /// <param name="regionSystemName">Name of the region.</param>
        /// <returns></returns>
        private Ec2RegionViewModel CreateEC2RegionViewModel(string regionSystemName)
        {
            Ec2RegionViewModel ec2RegionVm = null;
            // The region model is resolved from the container by name, using the region system
            // name as the registration key.
            IEC2Region ec2RegionModel = ServiceLocator.Current.GetInstance<IEC2Region>(regionSystemName);
            ec2RegionVm = new Ec2RegionViewModel(this._logger, ec2RegionModel);

            return ec2RegionVm;
        }


        /// <summary>
        /// User selected new EC2 region ViewModel
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public Task OnRegionChangedAsync(RegionEndpoint region, CancellationToken cancellationToken)
        {
            // Property change notifications from this body are raised on a thread-pool thread
            // rather than the caller's thread.
            return Task.Run(() =>
            {
                lock (_regionLock)
                {
                    if (region == null)
                    {
                        this.SelectedRegion = null;
                        this._selectedRegionEndpoint = null;
                        this.RaisePropertyChanged("SelectedRegionEndpoint");
                        return;
                    }

                    // Regions are compared by display name here, while the SelectedRegion setter
                    // compares them by system name.
                    if (this.SelectedRegion == null || region.DisplayName != this.SelectedRegion.RegionDisplayName)
                    {
                        // The endpoint is published before the region view model is built, so
                        // listeners can briefly see the new endpoint paired with the previous region
                        // view model.
                        this._selectedRegionEndpoint = region;
                        this.RaisePropertyChanged("SelectedRegionEndpoint");

                        Ec2RegionViewModel ec2RegionVm = this.CreateEC2RegionViewModel(this.SelectedRegionEndpoint.SystemName);
                        if (ec2RegionVm != null)
                        {
                            this.SelectedRegion = ec2RegionVm;
                        }
                        else
                        {
                            _logger.ErrorFormat(CultureInfo.InvariantCulture, "OnRegionChangedAsync was unsuccessful in Ec2RegionViewModel Creation: region display name = '{0}'", SelectedRegionEndpoint.DisplayName);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._ec2RegionViewModel != null)
                {
                    _ec2RegionViewModel.Dispose();
                }

                // The handler is detached so the settings view model, which may outlive this
                // instance, does not keep it alive or call into it after disposal.
                this._addInSettingsViewModel.AddInCredentialsChanged -= OnAddInCredentialsChanged;
                this.Cleanup();
            }
        }
    }
}
