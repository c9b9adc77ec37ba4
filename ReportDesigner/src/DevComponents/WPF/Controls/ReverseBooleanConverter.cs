/*
 * Value converter that negates a Boolean in both directions, so true displays as false and false
 * writes back as true; the unboxing cast makes null or non-bool input throw.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Reverses a Boolean value
    /// </summary>
    public class ReverseBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return !(bool)value;
        }

        #endregion
    }
}
