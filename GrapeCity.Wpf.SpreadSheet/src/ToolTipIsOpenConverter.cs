/*
 * Turns three bound values (an active flag, a message and a title) into whether a tooltip should
 * be open. It is true only when the flag is set and there is text to show.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class ToolTipIsOpenConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset first binding counts as inactive rather than failing the cast; the values
            // must arrive in the order flag, message, title.
            bool isActive = (values[0] != DependencyProperty.UnsetValue) && (bool)values[0];
            string message = (string)values[1];
            string title = (string)values[2];
            if (isActive)
            {
                if (!string.IsNullOrEmpty(message) || !string.IsNullOrEmpty(title))
                    return true;
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
