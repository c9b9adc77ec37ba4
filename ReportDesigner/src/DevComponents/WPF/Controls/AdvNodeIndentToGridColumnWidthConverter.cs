/*
 * Turns a double indent into a GridLength for a grid column width, replacing NaN or infinite input
 * with 1. Only one-way binding works, because ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
	public class AdvNodeIndentToGridColumnWidthConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double width = (double) value;

			if (double.IsNaN(width) || double.IsInfinity(width))
				width = 1;

			return new GridLength(width);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
