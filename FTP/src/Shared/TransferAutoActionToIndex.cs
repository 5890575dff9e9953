using FTP.ViewModel.Preferences;
using System;
using System.Globalization;
using System.Windows.Data;

namespace FTP.Shared
{
	/// <summary>
	/// Describes how to translate a model's ConflictAutomaticAction int value to
	/// a valid enum and vice versa.
	/// </summary>
	[ValueConversion( typeof ( ConflictAutomaticAction ), typeof ( int ) )]
	public class TransferAutoActionToIndex : IValueConverter
	{
		/// <summary>
		/// Converts a ConflictAutomaticAction value into an integer.
		/// </summary>
		/// <param name="value">ConflictAutomaticAction enum describing the duplicate auto-resolver behaviour.</param>
		/// <param name="targetType">Target type.</param>
		/// <param name="parameter">unused.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>int used with the view.</returns>
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// The cast unboxes, so value must be a boxed ConflictAutomaticAction; a null or an int
			// of another type throws instead of converting.
			return ( int ) ( ( ConflictAutomaticAction ) value );
		}

		/// <summary>
		/// Converts an integer in a value of the ConflictAutomaticAction enum.
		/// </summary>
		/// <param name="value">int value from the ui.</param>
		/// <param name="targetType">Target type.</param>
		/// <param name="parameter">unused.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>ConflictAutomaticAction enum.</returns>
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// The cast assumes the bound value is a boxed int. Any number outside 1 to 3,
			// including negatives, falls back to Ask rather than throwing.
			switch ( ( int ) value )
			{
				case 1:
					return ConflictAutomaticAction.Replace;

				case 2:
					return ConflictAutomaticAction.Rename;

				case 3:
					return ConflictAutomaticAction.Ignore;

				// 0 and every unknown index share Ask, so a new enum member needs its own case
				// here or it silently becomes Ask.
				case 0:
				default:
					return ConflictAutomaticAction.Ask;
			}
		}
	}
}
