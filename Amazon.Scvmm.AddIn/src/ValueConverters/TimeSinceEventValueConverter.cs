/*
 * Turns a DateTimeOffset bound from the view into a localized "time ago" text taken from the
 * resource strings, choosing the largest unit that applies; the conversion runs one way only.
 */
namespace Amazon.Scvmm.AddIn.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Amazon.Scvmm.AddIn.Properties;

    /// <summary>Shows how long ago an event happened, e.g. "5 minutes ago".</summary>
    public class TimeSinceEventValueConverter : IValueConverter
    {
        /// <summary>
        /// Any value that isn't a DateTimeOffset, null included, shows as empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTimeOffset))
            {
                return string.Empty;
            }

            // The span is measured against the local clock when the binding evaluates, so the text
            // changes only when the binding refreshes; a timestamp in the future gives a negative
            // span that fails every test and ends as the "now" text.
            TimeSpan elapsed = DateTimeOffset.Now - (DateTimeOffset)value;
            // A year is a block of 365 days with no leap days: 800 days gives years 2 and days 70,
            // shown with the years-and-days text, while 366 days gives years 1 and days 1.
            int years = elapsed.Days / 365;
            int days = elapsed.Days % 365;
            if (years > 1)
            {
                return days == 0 ? string.Format(culture, Resources.TimeSinceEventValueConverter_ElaspedTimeYearsAndNoDaysAgo, years)
                    : days == 1 ? string.Format(culture, Resources.TimeSinceEventValueConverter_ElaspedTimeYearsAndOneDayAgo, years)
                    : string.Format(culture, Resources.TimeSinceEventValueConverter_ElaspedTimeYearsAndDaysAgo, years, days);
            }

            if (years == 1)
            {
                return days == 0 ? Resources.TimeSinceEventValueConverter_ElaspedTimeOneYearAgo
                    : days == 1 ? Resources.TimeSinceEventValueConverter_ElaspedTimeOneYearOneDayAgo
                    : string.Format(culture, Resources.TimeSinceEventValueConverter_ElaspedTimeOneYearDaysAgo, days);
            }

            if (elapsed.TotalDays >= 2)
            {
                return string.Format(culture, Resources.TimeSinceEventValueConverter_ElaspedTimeDaysAgo, elapsed.Days);
            }

            if (elapsed.TotalDays >= 1)
            {
                return Resources.TimeSinceEventValueConverter_ElaspedTimeOneDayAgo;
            }

            if (elapsed.TotalHours >= 2)
            {
                // Below one day the Hours component equals the whole hours elapsed, so 5 h 40 min
                // shows as 5 hours.
                return string.Format(culture, Resources.TimeSinceEventValueConverter_ElaspedTimeHoursAgo, elapsed.Hours);
            }

            if (elapsed.TotalHours >= 1)
            {
                return Resources.TimeSinceEventValueConverter_ElaspedTimeOneHourAgo;
            }

            if (elapsed.TotalMinutes >= 2)
            {
                return string.Format(culture, Resources.TimeSinceEventValueConverter_ElaspedTimeMinutesAgo, elapsed.Minutes);
            }

            if (elapsed.TotalMinutes >= 1)
            {
                return Resources.TimeSinceEventValueConverter_ElaspedTimeOneMinuteAgo;
            }

            // Under five seconds reads as now; from five seconds up to a minute it reads as less
            // than a minute.
            return elapsed.TotalSeconds >= 5 ? Resources.TimeSinceEventValueConverter_ElaspedTimeLessThanMinute : Resources.TimeSinceEventValueConverter_ElaspedTimeNow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way bindings on this converter would throw here.
            throw new NotSupportedException();
        }
    }
}
