/*
 * Lists AWS regions asynchronously and maps between a region's system name, display name and
 * RegionEndpoint. Each lookup returns a bool and puts its result in an out parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IAwsRegions
    {
        Task<IEnumerable<RegionEndpoint>> GetAllAwsRegionsAsync();
        bool TryGetRegionDisplayName(string regionSystemName, out string regionDisplayName);
        bool TryGetRegionSystemName(string regionDisplayName, out string regionSystemName);
        bool TryGetRegionEndpointFromDisplayName(string regionDisplayName, out RegionEndpoint endpoint);
        bool TryGetRegionEndpointFromSystemName(string systemDisplayName, out RegionEndpoint endpoint);
        /// <summary>
        /// Called by RemoveContainerControlledEC2RegionModels before it clears the cached region
        /// singletons.
        /// </summary>
        void DiscardRegionList();
    }
}
