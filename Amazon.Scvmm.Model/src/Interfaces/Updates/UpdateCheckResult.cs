/*
 * Lists the three outcomes of an update check, one of which is being unable to check.
 */
namespace Amazon.Scvmm.Model.Interfaces.Updates
{
    public enum UpdateCheckResult
    {
        NewerVersionAvailable,
        UsingMostRecentVersion,
        CouldNotCheckForUpdates
    }
}
