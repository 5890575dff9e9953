namespace Amazon.Scvmm.ViewModel.ViewModelLocator
{
    using System;

    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;

    using Amazon.Scvmm.Model.Interfaces;
    using Amazon.Scvmm.Tools.Utilities.Logging;
    using Amazon.Scvmm.ViewModel.Ec2;
    using Amazon.Scvmm.ViewModel.Implementations;
    using Amazon.Scvmm.ViewModel.Interfaces;
    using Amazon.Scvmm.ViewModel.Objects;
    using Amazon.Scvmm.ViewModel.Regions;
    using Amazon.Scvmm.ViewModel.Updates;
    using Amazon.Scvmm.ViewModel.Notifications;

    /// <remarks>
    /// <para>
    /// Place all top-level view model definitions in this class. 
    /// This class acts as a view model locator for the application. 
    /// It provides the view with a way to find its view model
    /// </para>
    /// <para>
    /// Use the <strong>ViewModelLocator</strong> xaml resource to hook a view model up to a view
    /// </para>
    /// </remarks>
    public class ViewModelLocator
    {
        #region Instance variables

        /// <lock>
        /// Ensures that the service is only set up once.
        /// </lock>
        private static readonly Lazy<ViewModelLocatorService> locatorService = new Lazy<ViewModelLocatorService>(() => new ViewModelLocatorService());

        #endregion

        public ViewModelLocator()
        {
        }

        #region Track the service Instance

        /// <summary>
        /// Every locator instance shares this one lazily built service, so the container
        /// registrations run once per process no matter how many views create a locator.
        /// </summary>
        protected static Lazy<ViewModelLocatorService> Service
        {
            get
            {
                return locatorService;
            }
        }

        #endregion Track the service Instance

        #region Properties

        /// <summary>
        /// Root view model mixing Ec2 accounts with corresponding CloudFormation account
        /// </summary>
        public RootEc2ViewModel RootEc2
        {
            get
            {
                // First access builds the service, which needs ServiceLocator.Current already
                // pointing at a Unity container; otherwise this getter throws.
                return Service.Value.RootEc2;
            }
        }

        public AddInSettingsViewModel AddinSettings
        {
            get
            {
                return Service.Value.AddinSettings;
            }
        }

        public NotificationCenterViewModel NotificationCenter
        {
            get
            {
                return Service.Value.NotificationCenter;
            }
        }

        #endregion Properties

        #region Nested classes

        /// <summary>
        /// Service that resolves all the ViewModels
        /// </summary>
        protected class ViewModelLocatorService
        {
            #region IoC Container

            /// <summary>
            /// Constructor: Sets up all the IoC dependency mappings and resolves the root ViewModel
            /// </summary>
            public ViewModelLocatorService()
            {
                // The container comes from the global service locator, so resolving through
                // ServiceLocator.Current below reaches the same registrations made here.
                IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();
                // Container-controlled lifetime makes every resolve return the same root model, so
                // all views bound to it share one state.
                container.RegisterType<RootEc2ViewModel>(new ContainerControlledLifetimeManager());

                // Register a regional instance per each available AWS region
                foreach (RegionEndpoint region in RegionEndpoint.EnumerableAllRegions)
                {
                    // Each registration is named by the region's system name, so a regional model
                    // must be resolved with that name; resolving without a name does not use these
                    // mappings.
                    container.RegisterType<RegionalInstanceViewModel>
                    (
                        region.SystemName,
             new InjectionConstructor
             (
                            new ResolvedParameter<ILogger>(),
              new ResolvedParameter<IEC2Region>(region.SystemName),
                            new ResolvedParameter<IRemoteDesktopCaller>(),
                            new ResolvedParameter<IDispatcher>(),
                            new ResolvedParameter<ICacheConfiguration>()
                        )
                    );
                }

                // Registered as a single instance so every consumer sees the same update state.
                container.RegisterType<AddinUpdatesViewModel>(new ContainerControlledLifetimeManager());

                container.RegisterType<AddInSettingsViewModel>(new ContainerControlledLifetimeManager());

                // The factory is registered before the notification center so the center can take
                // it as a constructor dependency when resolved.
                container.RegisterType<INotificationViewModelFactory, NotificationViewModelFactory>(new ContainerControlledLifetimeManager());
                container.RegisterType<NotificationCenterViewModel>(new ContainerControlledLifetimeManager());
            }

            #endregion IoC Container

            #region Properties

            /// <summary>
            /// Root view model mixing Ec2 accounts with corresponding CloudFormation account
            /// </summary>
            public RootEc2ViewModel RootEc2
            {
                get
                {
                    // The singleton registration means repeated reads of this property return the
                    // same object.
                    return ServiceLocator.Current.GetInstance<RootEc2ViewModel>();
                }
            }

            public AddInSettingsViewModel AddinSettings
            {
                get
                {
                    return ServiceLocator.Current.GetInstance<AddInSettingsViewModel>();
                }
            }

            public NotificationCenterViewModel NotificationCenter
            {
                get
                {
                    return ServiceLocator.Current.GetInstance<NotificationCenterViewModel>();
                }
            }

            #endregion Properties
        }
        #endregion Nested classes
    }
}
