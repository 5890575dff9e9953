/*
 * One-way converter that returns the password string unchanged, or a "no password" resource text
 * when the value is null, empty or not a string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Amazon.Scvmm.ViewModel.Properties;

namespace Amazon.Scvmm.ViewModel.ValueConverters
{
    public class PasswordValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string password = value as string;
            if (string.IsNullOrEmpty(password))
            {
                // Non-string values also reach this branch, because the as cast yields null for
                // them.
                return Resources.PasswordValueConverter_NoPassword;
            }

            return password;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
