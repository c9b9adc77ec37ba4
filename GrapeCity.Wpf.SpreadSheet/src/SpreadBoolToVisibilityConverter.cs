/*
 * Maps true to Visible and false to Hidden, so a hidden element keeps its layout space; non-bool
 * input and ConvertBack both return null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GrapeCity.Wpf.SpreadSheet
{
    [ValueConversionAttribute(typeof(bool), typeof(Visibility))]
    internal sealed class SpreadBoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool b = (bool)value;
                return b ? Visibility.Visible : Visibility.Hidden;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

}
