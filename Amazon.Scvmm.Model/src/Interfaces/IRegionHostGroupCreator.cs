/*
 * Declares creation of host groups for regions, with an event carrying a boolean.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System;

    public interface IRegionHostGroupCreator
    {
        void CreateHostGroupsForRegions();

        event EventHandler<bool> RegionsCreated;
    }
}
