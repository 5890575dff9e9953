/*
 * Turns an EC2 instance state string into a localized display label for one-way WPF bindings. The
 * value is compared without regard to case against the SDK's InstanceStateName values, in a fixed
 * order, and the first match picks its resource string. Null, empty and non-string values give an
 * empty string. An unmatched state gives the unknown-value resource followed by the raw state in
 * parentheses.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Amazon.EC2;
using Amazon.Scvmm.ViewModel.Properties;

namespace Amazon.Scvmm.ViewModel.ValueConverters
{
    public class InstanceStateNameValueConverter : IValueConverter
    {
        /// <summary>
        /// The SDK state values are read once into static strings and reused on every conversion.
        /// </summary>
        private static readonly string RunningState = InstanceStateName.Running.Value;
        private static readonly string PendingState = InstanceStateName.Pending.Value;
        private static readonly string StoppingState = InstanceStateName.Stopping.Value;
        private static readonly string StoppedState = InstanceStateName.Stopped.Value;
        private static readonly string ShuttingDownState = InstanceStateName.ShuttingDown.Value;
        private static readonly string TerminatedState = InstanceStateName.Terminated.Value;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast turns any non-string, such as a boxed number, into null, which then
            // yields an empty string.
            string state = value as string;
            if (string.IsNullOrEmpty(state))
            {
                return string.Empty;
            }

            // OrdinalIgnoreCase means a state in any letter casing matches the same label.
            if (string.Compare(
                RunningState,
                state,
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Resources.InstanceStateNameValueConverter_RunningState;
            }

            if (string.Compare(
                PendingState,
                state,
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Resources.InstanceStateNameValueConverter_PendingState;
            }

            if (string.Compare(
                StoppingState,
                state,
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Resources.InstanceStateNameValueConverter_StoppingState;
            }

            if (string.Compare(
                StoppedState,
                state,
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Resources.InstanceStateNameValueConverter_StoppedState;
            }

            if (string.Compare(
                ShuttingDownState,
                state,
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Resources.InstanceStateNameValueConverter_ShuttingDownState;
            }

            if (string.Compare(
                TerminatedState,
                state,
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Resources.InstanceStateNameValueConverter_TerminatedState;
            }

            // For example, a state "hibernating" becomes the unknown-value text followed by "
            // (hibernating)".
            return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", Resources.Converter_UnknownValue, state);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding with this converter throws.
            throw new NotImplementedException();
        }
    }
}
