/*
 * Shows decimal values as whole-number text with group separators and parses text back, falling
 * back to zero for null, empty or unparseable input.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TodoREST
{
	public class DecimalConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return "0";
			}

			var decimalValue = (decimal)value;
			return $"{decimalValue:N0}";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var valueString = value as string;
			if (string.IsNullOrEmpty(valueString))
			{
				return 0;
			}

			if (decimal.TryParse(valueString, out decimal valueDecimal))
			{
				return valueDecimal;
			}

			// Fallbacks return an int 0, not a decimal, unlike the parsed path.
			return 0;
		}
	}
}
