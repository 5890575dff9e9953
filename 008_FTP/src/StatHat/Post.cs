namespace StatHat
{
    /// <summary>
    /// Usage counters for the stats service. Its account keys are not in the code, so nothing is sent.
    /// </summary>
    public static class Post
    {
        public static void EzCounter(string key, string stat, double count)
        {
        }
    }
}
