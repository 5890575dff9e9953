/*
 * Maps an EC2 platform string to a localized label for one-way bindings. A missing or empty
 * platform is shown as Linux. The Windows value matches without regard to case. Any other value
 * gives the unknown-value text with the raw value in parentheses.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Amazon.EC2;
using Amazon.Scvmm.ViewModel.Properties;

namespace Amazon.Scvmm.ViewModel.ValueConverters
{
    public class PlatformNameValueConverter : IValueConverter
    {
        private static readonly string PlatformWindows = PlatformValues.Windows.Value;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string platform = value as string;
            // An empty, null or non-string value is read as Linux; only the Windows value is ever
            // matched explicitly.
            if (string.IsNullOrEmpty(platform))
            {
                return Resources.PlatformNameValueConverter_PlatformLinux;
            }

            if (string.Compare(
                PlatformWindows,
                platform,
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Resources.PlatformNameValueConverter_PlatformWindows;
            }

            // For example, a platform "other" becomes the unknown-value text followed by "
            // (other)".
            return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", Resources.Converter_UnknownValue, platform);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
