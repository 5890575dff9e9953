// Stand-in for the client library of the StatHat stats service, which no registry serves: the usage
// counter the client calls. Its account keys are not in the code, so nothing is sent.
namespace StatHat
{
    /// <summary>
    /// Usage counters for the stats service.
    /// </summary>
    public static class Post
    {
        public static void EzCounter(string key, string stat, double count)
        {
        }
    }
}
