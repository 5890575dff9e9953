namespace Amazon.Scvmm.AddIn
{
    using System;
    using System.Globalization;
    using System.Reflection;

    using Amazon.Scvmm.Model;
    using Amazon.Scvmm.Model.Implementations;
    using Amazon.Scvmm.Model.Interfaces;
    using Amazon.Scvmm.Tools.Utilities.Logging;
    using Amazon.Scvmm.ViewModel.Implementations;
    using Amazon.Scvmm.ViewModel.Interfaces;

    using GalaSoft.MvvmLight.Messaging;

    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;
    using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns;
    using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell;

    using IDispatcher = Amazon.Scvmm.ViewModel.Interfaces.IDispatcher;
    using PowerShellContext = Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell.PowerShellContext;

    /// <summary>Initializes IOC for the .xaml page's ViewModel.</summary>
    internal static class Initialization
    {
        /// <summary>Injection container.</summary>
        private static IUnityContainer _container;

        /// <summary>Determines whether this instance is initialized.</summary>
        private static bool initialized;

        /// <summary>Does the basic unity initialization required by a view.</summary>
        public static void Initialize()
        {
            // Both add-in entry points call this method. The static flag stops a second call from
            // rebuilding the container and replacing the locator, which would drop registrations
            // such as the dispatcher.
            if (!initialized)
            {
                // The resolver is hooked first so that any later failed load of the service
                // locator assembly gets redirected.
                RedirectServiceLocatorAssembly();

                // The flag is set before the remaining steps, so if one of them throws, later
                // calls will not retry setup.
                initialized = true;

                LoggingConfiguration.ConfigureLogging();

                _container = new UnityContainer().AddNewExtension<BuildTracking>().AddNewExtension<LogCreation>();

                _container.RegisterType<ILogger>();

                var logger = _container.Resolve<ILogger>();
                logger.Debug("Unity logging started");

                RegisterModelImplementations();

                // The locator provider is set only after the model registrations, so nothing
                // resolves through it from a half-filled container.
                ServiceLocator.SetLocatorProvider(() => { return new UnityServiceLocator(_container); });
            }
        }

        /// <summary>.NET 4.5, VMM 2012 R2 DA may load Intro0.dll and try to load Microsoft.Practices.ServiceLocation Version 1.2.4.4 for it.  
        /// However, Amazon.Scvmm.AddIn.dll that was also loaded uses 1.0.0.0.  We preload the 1.0.0.0 reference, so the PerformAction and 
        /// RootEc2ViewModel don't initialize twice.</summary>
        private static void RedirectServiceLocatorAssembly()
        {
            // The handler is declared null first so the lambda can refer to itself and unhook.
            ResolveEventHandler handler = null;
            handler = (sender, Args) =>
                {
                    AssemblyName requestedAssembly = new AssemblyName(Args.Name);

                    // Returning null leaves every other assembly to the normal resolution path.
                    if (requestedAssembly.Name != "Microsoft.Practices.ServiceLocation")
                    {
                        return null;
                    }

                    requestedAssembly.Version = new Version("1.0.0.0");
                    requestedAssembly.SetPublicKeyToken(new AssemblyName("x, PublicKeyToken=31bf3856ad364e35").GetPublicKeyToken());
                    requestedAssembly.CultureInfo = CultureInfo.InvariantCulture;

                    // The handler unhooks before loading, so only the first failed request is
                    // redirected and Assembly.Load cannot re-enter it.
                    AppDomain.CurrentDomain.AssemblyResolve -= handler;

                    return Assembly.Load(requestedAssembly);
                };

            AppDomain.CurrentDomain.AssemblyResolve += handler;
        }

        /// <summary>Sets the dispatcher to be used by ViewModels.</summary>
        public static void SetDispatcher()
        {
            // The dispatcher is registered once, using the dispatcher of the first thread to call
            // this method. Later calls keep that registration.
            if (!_container.IsRegistered<IDispatcher>())
            {
                if (System.Windows.Threading.Dispatcher.CurrentDispatcher != null)
                {
                    // This lifetime manager makes the container hold the dispatcher as a single
                    // shared instance.
                    _container.RegisterInstance<IDispatcher>(
                        new DispatcherInvoker(System.Windows.Threading.Dispatcher.CurrentDispatcher), 
                        new ContainerControlledLifetimeManager());
                }
            }
        }

        /// <summary>Registers the model's container implementations.</summary>
        private static void RegisterModelImplementations()
        {
            // Register model with Unity
            UnityInitialization.Initialize(_container);
        }

        /// <summary>Updates  <see cref="IPowerShellContext" /> and <see cref="AddInProfile" />.</summary>
        /// <param name="powerShellContext">The incoming PowerShell context.</param>
        /// <param name="userDetails">The incoming user details.</param>
        internal static void UpdateAddInContext(PowerShellContext powerShellContext, UserDetails userDetails)
        {
            // Initialize must have run before this, or the locator has no provider.
            var logger = ServiceLocator.Current.GetInstance<ILogger>();

            // Get the IPowerShellContext from Unity
            try
            {
                // Each lookup has its own try block, so a failure to resolve one service is logged
                // without stopping the update of the other.
                var m_powerShellContext = ServiceLocator.Current.GetInstance<IPowerShellContext>();

                // Initialize it
                m_powerShellContext.PowerShellContext = powerShellContext;
            }
            catch (ActivationException ex)
            {
                logger.Error("Could not find IPowerShellContext to recieve PowerShellContext.", ex);
            }

            // Get the SyteRioProfile from Unity
            try
            {
                // Resolved as the concrete AddInProfile type, then refreshed with the host's
                // current user details.
                var addInProfile = ServiceLocator.Current.GetInstance<AddInProfile>();

                // Initialize it
                addInProfile.UpdateWith(userDetails);
            }
            catch (ActivationException ex)
            {
                logger.Error("Could not find ISyteRioProfile to recieve UserDetails.", ex);
            }
        }
    }
}
