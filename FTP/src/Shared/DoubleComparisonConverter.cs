namespace FTP.Shared
{
    /// <summary>
    /// Compares the scale of the view slider with the thresholds of the views.
    /// </summary>
    public static class DoubleComparisonConverter
    {
        public static bool IsLessThan(double value, double threshold)
        {
            return value < threshold;
        }
    }
}
