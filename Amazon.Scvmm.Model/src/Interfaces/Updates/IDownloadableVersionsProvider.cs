/*
 * Declares an asynchronous source of downloadable add-in versions, returned as current and
 * previous versions.
 */
namespace Amazon.Scvmm.Model.Interfaces.Updates
{
    using System.Threading.Tasks;

    public interface IDownloadableVersionsProvider
    {
        Task<IAddinVersions> GetDownloadableVersionsAsync();
    }
}
