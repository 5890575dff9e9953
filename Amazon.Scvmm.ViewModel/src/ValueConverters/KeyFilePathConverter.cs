/*
 * One-way converter that shows the key file path unchanged, or a "no file selected" resource text
 * when the value is null, empty or not a string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Amazon.Scvmm.ViewModel.Properties;

namespace Amazon.Scvmm.ViewModel.ValueConverters
{
    public class KeyFilePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            if (string.IsNullOrEmpty(path))
            {
                // Gives the user a placeholder instead of a blank field when no path is set.
                return Resources.InstancePasswordViewModel_NoFileSelected;
            }

            return path;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
