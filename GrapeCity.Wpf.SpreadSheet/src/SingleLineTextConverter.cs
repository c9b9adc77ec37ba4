/*
 * Flattens a value's text to one line for display bindings by turning each CRLF pair, then each
 * lone LF or CR, into a space; null stays null and ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GrapeCity.Wpf.SpreadSheet
{
    [ValueConversionAttribute(typeof(object), typeof(string))]
    internal sealed class SingleLineTextConverter : IValueConverter
    {
        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string text = value.ToString();
                // CRLF is replaced first so that "a\r\nb" becomes "a b", not "a  b".
                return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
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
