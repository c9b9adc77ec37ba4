/*
 * Hides an element when the bound value is null, an empty string or not a string at all, and shows
 * it for any other string, including one made only of whitespace.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ReportDesign
{
    class TextToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; writing back through a binding throws.
            throw new NotSupportedException();
        }
    }
}
