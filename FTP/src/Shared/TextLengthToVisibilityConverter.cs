using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace FTP.Shared
{
	/// <summary>
	/// This class is used to convert the length of a string to a value of the enumeration Visibility.
	/// </summary>
	[ValueConversion( typeof ( System.String ), typeof ( System.Windows.Visibility ) )]
	public class TextLengthToVisibilityConverter : IValueConverter
	{
		/// <summary>
		/// Converts a string to one of the two values of Visibility.
		/// </summary>
		/// <param name="value">String value from the ui.</param>
		/// <param name="targetType">Target type.</param>
		/// <param name="paramter">unused.</param>
		/// <param name="culture">unused.</param>
		/// <returns>If string is empty, it returns collapsed, if it's not, it returns visible.</returns>
		public object Convert( object value, Type targetType, object paramter, CultureInfo culture )
		{
			// A null or empty string yields Collapsed.
			// Whitespace-only text counts as non-empty and shows Visible.
			string s = ( string ) value;
			if ( s == null || s.Length == 0 )
				return Visibility.Collapsed;
			return Visibility.Visible;
		}

		/// <summary>
		/// UNSUPPORTED
		/// </summary>
		/// <param name="value">unused.</param>
		/// <param name="targetType">unused.</param>
		/// <param name="parameter">unused.</param>
		/// <param name="culture">unused.</param>
		/// <exception cref="System.NotSupportedException">
		///  If the convert back operation is attempted.
		/// </exception>
		/// <returns>NOTHING</returns>
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// One-way converter: bindings using it must be OneWay, or writing back from the target
			// throws.
			throw new NotSupportedException();
		}
	}
}
