/*
 * Declares an asynchronous lookup of available add-in versions and an update check that returns an
 * UpdateCheckResult paired with those versions.
 */
namespace Amazon.Scvmm.Model.Interfaces.Updates
{
    using System;
    using System.Threading.Tasks;

    public interface IAddinUpdateChecker
    {
        Task<IAddinVersions> GetAvailableAddinVersions();
        Task<Tuple<UpdateCheckResult, IAddinVersions>> CheckForNewVersionAsync();
    }
}
