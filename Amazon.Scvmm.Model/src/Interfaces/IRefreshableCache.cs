/*
 * Declares one parameterless method, OnCacheRefresh, for types that react to cache refreshes.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IRefreshableCache
    {
        void OnCacheRefresh();
    }
}
