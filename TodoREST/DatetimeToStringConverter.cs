/*
 * Shows DateTime values as dd-MMM-yyyy local-time text and parses text back, mapping
 * Constants.EmptyDate or earlier to blank and unparseable input to Constants.EmptyDate.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TodoREST
{
	public class DatetimeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return string.Empty;
			}

			var result = (DateTime)value;

			if (result <= Constants.EmptyDate)
			{
				return string.Empty;
			}

			return result.ToLocalTime().ToString("dd-MMM-yyyy");
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// A null value throws in ToString and is caught, ending like unparseable text.
				if (!DateTime.TryParse(value.ToString(), out DateTime result))
				{
					result = Constants.EmptyDate;
				}
				return result;
			}
			catch
			{
				return Constants.EmptyDate;
			}
		}
	}
}
