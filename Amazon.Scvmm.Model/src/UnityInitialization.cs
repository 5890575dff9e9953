/*
 * Wires the model layer into a Unity container. Initialize registers shared services as
 * container-wide singletons and model and helper types as transient registrations. For every known
 * region it also adds named volume, instance and region registrations keyed by the region's system
 * name. Each named region model is built from the operations registered under the same name, so
 * resolving IEC2Region by a system name yields an object bound to that endpoint.
 * RemoveContainerControlledEC2RegionModels later discards the cached region list and region
 * singletons so that the next resolution rebuilds them.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using Amazon.Scvmm.Model.Implementations;
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Scvmm.Model.Implementations.Updates;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Microsoft.Practices.Unity;
using Microsoft.Practices.ServiceLocation;

namespace Amazon.Scvmm.Model
{
    public static class UnityInitialization
    {
        private static readonly TimeSpan CacheStalenessThreshhold = TimeSpan.FromMinutes(10.0);
        /// <summary>
        /// Both TimeSpans reach CacheConfiguration as fixed InjectionParameters in constructor
        /// order, staleness first and refresh second, so swapping them would exchange the two
        /// values without any error.
        /// </summary>
        private static readonly TimeSpan CacheAutoRefreshInterval = TimeSpan.FromSeconds(10.0);

        public static void Initialize(IUnityContainer container)
        {
            // A missing or unparseable UseAddInProfile setting picks the add-in profile, as
            // UseAddinProfile shows.
            if (UseAddinProfile())
            {
                container.RegisterType<ISyteRioProfile, AddInProfile>(new ContainerControlledLifetimeManager());
            }
            else
            {
                container.RegisterType<ISyteRioProfile, WindowsUserSyteRioProfile>(new ContainerControlledLifetimeManager());
            }

            // ContainerControlledLifetimeManager makes a singleton, so every resolution from this
            // container gets the same settings object, PowerShell context, and so on.
            container.RegisterType<IAddInSettings, AddInSettings>(
                new ContainerControlledLifetimeManager());
            container.RegisterType<IPowerShellContext, PowerShellContext>(
                new ContainerControlledLifetimeManager());

            // Registrations without a lifetime manager use Unity's default transient lifetime, so
            // each resolve builds a new object.
            container.RegisterType<IRegionHostGroupCreator, RegionHostGroupCreator>();

            container.RegisterType<IAddinVersionProvider, Ec2ModelVersionProvider>();
            container.RegisterType<IVersionDataDownloader, HttpVersionDataDownloader>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDownloadableVersionsProvider, DownloadableVersionsProvider>(
                new ContainerControlledLifetimeManager());
            container.RegisterType<IAddinUpdateChecker, AddinUpdateChecker>(
                new ContainerControlledLifetimeManager());

            container.RegisterType<INotificationRepository, NotificationRepository>(
                new ContainerControlledLifetimeManager());

            container.RegisterType<IAwsCredentialsManager, SyteRioStoreCredentialsManager>(
                new ContainerControlledLifetimeManager());

            container.RegisterType<IAmazonRequestFactory, AmazonRequestFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAmazonClientFactory, AmazonClientFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAwsRegions, AwsRegions>(new ContainerControlledLifetimeManager());
            // CacheConfiguration stays transient; its InjectionConstructor resolves ILogger from
            // the container and supplies the two TimeSpans above as fixed values.
            container.RegisterType<ICacheConfiguration, CacheConfiguration>(new InjectionConstructor(new ResolvedParameter<ILogger>(),
                new InjectionParameter(CacheStalenessThreshhold), new InjectionParameter(CacheAutoRefreshInterval)));

            container.RegisterType<IRemoteDesktopCaller, RemoteDesktopCaller>();
            container.RegisterType<IFileHelper, FileHelper>();

            container.RegisterType<IEbsVolume, EbsVolume>();

            container.RegisterType<IEC2Instance, EC2Instance>();
            container.RegisterType<IIamInstanceProfile, IamInstanceProfile>();

            container.RegisterType<IIamPermissions, IamPermissions>();
            container.RegisterType<IVolumeAttachment, VolumeAttachment>();
            container.RegisterType<INetworkInterfaceOperations, NetworkInterfaceOperations>();

            container.RegisterType<IVpcOperations, VpcOperations>();

            // One set of named registrations per region, keyed by SystemName; resolving these
            // interfaces without a name does not match them.
            foreach (var endpoint in RegionEndpoint.EnumerableAllRegions)
            {
                // Transient; the endpoint is a fixed InjectionParameter, and the six arguments
                // must match the implementation's constructor in type and order for Unity to
                // select it.
                container.RegisterType<IEbsVolumeOperations, Amazon.Scvmm.Model.Implementations.EbsVolumeOperations>(endpoint.SystemName,
                    new InjectionConstructor(
                        new ResolvedParameter<ICacheConfiguration>(),
                        new ResolvedParameter<ILogger>(),
                        new InjectionParameter(endpoint),
                    new ResolvedParameter<IAmazonRequestFactory>(),
                    new ResolvedParameter<IAmazonClientFactory>(),
                    new ResolvedParameter<INotificationRepository>()));

                // EC2InstanceOperations takes the same arguments plus IIamPermissions, which sits
                // before the endpoint.
                container.RegisterType<IEC2InstanceOperations, EC2InstanceOperations>(endpoint.SystemName,
                    new InjectionConstructor(
                        new ResolvedParameter<ICacheConfiguration>(),
                        new ResolvedParameter<ILogger>(),
                        new ResolvedParameter<IIamPermissions>(),
                        new InjectionParameter(endpoint),
                    new ResolvedParameter<IAmazonRequestFactory>(),
                    new ResolvedParameter<IAmazonClientFactory>(),
                    new ResolvedParameter<INotificationRepository>()));

                // Only the region object is a per-name singleton. It resolves the instance and
                // volume operations registered under the same name, and the unnamed network
                // interface and VPC operations. Because those operations are transient, the cached
                // region keeps the set built at its first resolution until
                // RemoveContainerControlledEC2RegionModels clears it.
                container.RegisterType<IEC2Region, EC2Region>(endpoint.SystemName, new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(new ResolvedParameter<ILogger>(),
                        new InjectionParameter(endpoint),
                        new ResolvedParameter<IEC2InstanceOperations>(endpoint.SystemName),
                        new ResolvedParameter<IEbsVolumeOperations>(endpoint.SystemName),
                        new ResolvedParameter<INetworkInterfaceOperations>(),
                        new ResolvedParameter<IVpcOperations>()));
            }
        }

        /// <summary>
        /// bool.TryParse accepts only true or false, ignoring case and surrounding whitespace, and
        /// any other value, including null, falls back to true. For example, "False" returns false,
        /// while "0" or a missing key returns true.
        /// </summary>
        private static bool UseAddinProfile()
        {
            var profileFlag = ConfigurationManager.AppSettings["UseAddInProfile"];
            bool flag;
            if (!bool.TryParse(profileFlag, out flag))
                flag = true;
            return flag;
        }

        public static void RemoveContainerControlledEC2RegionModels()
        {
            // The container comes from the global ServiceLocator, so this works only once the
            // locator returns the container that Initialize filled.
            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
            // Within Initialize, this filter matches only the per-region EC2Region singletons; the
            // LINQ query is lazy and runs in the foreach below.
            var regionRegistrations =
                container.Registrations.Where(c => c.RegisteredType == typeof(IEC2Region)
                                                   && c.LifetimeManagerType == typeof(ContainerControlledLifetimeManager));

            // IAwsRegions is a singleton, so this clears the one region list every consumer
            // shares.
            var regionList = container.Resolve<IAwsRegions>();
            regionList.DiscardRegionList();

            foreach (var container_registration in regionRegistrations)
            {
                // RemoveValue drops only the cached instance and keeps the registration, so the
                // next resolve for that region name builds a new EC2Region with new instance and
                // volume operations.
                container_registration.LifetimeManager.RemoveValue();
            }
        }
    }
}
