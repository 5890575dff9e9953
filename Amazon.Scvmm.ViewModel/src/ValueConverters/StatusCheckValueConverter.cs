/*
 * Multi-binding converters that take exactly two values: an instance state string and a Tuple<int,
 * int> of passed and total status checks. The base class validates the inputs, finds each value by
 * its type, works out whether the instance is running or pending, and passes the result to the
 * abstract GetConvertedValue. StatusCheckValueConverter shows an initializing text for pending
 * instances, formatted check counts for running ones, and an empty string otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Amazon.EC2;
using Amazon.Scvmm.ViewModel.Properties;

namespace Amazon.Scvmm.ViewModel.ValueConverters
{
    public abstract class StatusCheckValueConverterBase : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            // Exactly two values are required, and each must be found by type, so one string plus
            // one tuple is the only accepted shape.
            if (values.Length != 2)
            {
                throw new ArgumentException("The values array must contain exactly two values", "values");
            }

            // Values are located by type rather than position, so both {"running", tuple} and
            // {tuple, "running"} work. Two strings leave no tuple, and the tuple lookup then
            // throws.
            string instanceState = this.GetValueOfType<string>(values);
            var checks = this.GetValueOfType<Tuple<int, int>>(values);

            // Item1 is passed as the passed-check count and Item2 as the total count.
            return GetConvertedValue(culture, IsRunningInstance(instanceState), IsPendingInstance(instanceState), checks.Item1, checks.Item2);
        }

        /// <summary>
        /// Derived converters decide the display value from the state flags and the check counts.
        /// </summary>
        protected abstract object GetConvertedValue(CultureInfo culture, bool isRunning, bool isPending, int passedChecks, int totalChecks);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private bool IsRunningInstance(string instanceState)
        {
            return string.Compare(instanceState, InstanceStateName.Running.Value, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private bool IsPendingInstance(string instanceState)
        {
            return string.Compare(instanceState, InstanceStateName.Pending.Value, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private T GetValueOfType<T>(object[] values) where T : class
        {
            // Null entries fail the is test, so they are never counted as a match.
            IEnumerable<T> typedValues = values.Where(v => v is T).Cast<T>();
            // Both zero matches and more than one match throw, which rejects ambiguous inputs.
            if (typedValues.Count() != 1)
            {
                throw new ArgumentException("Exactly one of the values must be of the requested type", "values");
            }

            return typedValues.First();
        }
    }

    public class StatusCheckValueConverter : StatusCheckValueConverterBase
    {
        /// <summary>
        /// Pending is tested first, so an instance flagged as both pending and running shows the
        /// initializing text.
        /// </summary>
        protected override object GetConvertedValue(CultureInfo culture, bool isRunning, bool isPending,
            int passedChecks, int totalChecks)
        {
            // Stays empty for every state other than pending or running.
            string statusCheckResult = string.Empty;
            if (isPending)
            {
                statusCheckResult = Resources.StatusCheckValueConverter_Initializing;
            }
            else if (isRunning) // no Status Check is available if the instance is anything but pending or running
            {
                // For example, 1 passed of 2 total fills the Running resource's two placeholders
                // with 1 and 2 in the given culture.
                statusCheckResult = string.Format(culture, Resources.StatusCheckValueConverter_Running, passedChecks, totalChecks);
            }

            return statusCheckResult;
        }
    }
}
