/*
 * Represents one EC2 region for display, exposing its endpoint's system and display names and the
 * view model of the instances in that region. The instance view model is created lazily on first
 * access. It is resolved from the service locator under the region's system name. Disposal
 * disposes it only if it was ever created, then runs MVVM Light's Cleanup.
 */
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Regions;
using GalaSoft.MvvmLight;
using System;
using Microsoft.Practices.ServiceLocation;

namespace Amazon.Scvmm.ViewModel.Ec2
{
   public class Ec2RegionViewModel : ViewModelBase, IDisposable
   {
      private ILogger _logger;
      private IEC2Region _ec2Region;
      private Lazy<RegionalInstanceViewModel> _regionalInstanceViewModel;

      public Ec2RegionViewModel(ILogger logger, IEC2Region ec2Region)
      {
         if (logger == null)
         {
            throw new ArgumentNullException("logger");
         }

         if (ec2Region == null)
         {
            throw new ArgumentNullException("ec2Region");
         }

         _logger = logger;
         _ec2Region = ec2Region;

         _regionalInstanceViewModel = new Lazy<RegionalInstanceViewModel>(CreateRegionalInstanceViewModel);
      }

      public string RegionSystemName
      {
         get { return _ec2Region.RegionEndpoint.SystemName; }
      }

      public string RegionDisplayName
      {
         get { return _ec2Region.RegionEndpoint.DisplayName; }
      }

      public RegionalInstanceViewModel InstancesInRegion
      {
         get { return _regionalInstanceViewModel.Value; }
      }

      private RegionalInstanceViewModel CreateRegionalInstanceViewModel()
      {
         // The region's system name is the registration name used for the lookup, so the
         // container's named registrations decide what each region receives.
         return ServiceLocator.Current.GetInstance<RegionalInstanceViewModel>(_ec2Region.RegionEndpoint.SystemName);
      }

      #region IDisposable Support
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Checking IsValueCreated avoids resolving an instance view model only to dispose it.
            if (_regionalInstanceViewModel.IsValueCreated)
            {
               _regionalInstanceViewModel.Value.Dispose();
            }

            Cleanup();
         }
      }
      #endregion
   }
}
