/*
 * Declares an asynchronous download of version data returned as a raw string.
 */
namespace Amazon.Scvmm.Model.Interfaces.Updates
{
    using System.Threading.Tasks;

    public interface IVersionDataDownloader
    {
        Task<string> DownloadVersionsAsync();
    }
}
