/*
 * One-way binding converter that turns a double radius into its circumference, 2πr, optionally
 * scaled by a numeric converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
	internal class RadiusToCircumferenceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double r = (double)value;
			double circumference = 2 * Math.PI * r;
			// A zero circumference returns a star GridLength instead of a number.
			if (circumference == 0)
				return new GridLength(1, GridUnitType.Star);
			// The parameter is parsed with en-US rules whatever the binding culture; for example r
			// = 10 with "0.5" gives about 31.42.
			if (parameter != null)
				circumference *= double.Parse((string)parameter, System.Globalization.CultureInfo.GetCultureInfo("en-US"));

			return circumference;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
