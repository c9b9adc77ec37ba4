/*
 * Provides two one-way WPF value converters. ConvertSourceObjectToBrush turns spreadsheet Color,
 * Fill and CfIcon values into brushes or icon images through a SharedObjects instance passed in
 * the binding parameter, and passes other values through unchanged. ColorToBrushConverter wraps
 * another color converter and puts its result into a SolidColorBrush.
 */
using System;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class ConvertSourceObjectToBrush : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be an object array with SharedObjects at index 0; icon conversion
            // also needs an int at index 1.
            var topScope = parameter as object[];
            var sharedObjects = topScope[0] as SharedObjects;
            if (value is GrapeCity.Spreadsheet.Color color)
            {
                return sharedObjects.GetBrush(ref color);
            }
            if (value is GrapeCity.Spreadsheet.Fill fill)
            {
                return sharedObjects.GetBrush(ref fill);
            }
            if (value is GrapeCity.Spreadsheet.CfIcon ic)
            {
                // The unboxing cast throws InvalidCastException unless slot 1 holds a boxed int.
                var icn = (int)topScope[1];
                return sharedObjects.GetCfIconImageSource(icn, ref ic);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class ColorToBrushConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Its Convert result must be a System.Windows.Media.Color, because Convert below casts it
        /// to one.
        /// </summary>
        private ColorConverter _colorConverter;

        internal ColorToBrushConverter(ColorConverter colorConverter)
        {
            this._colorConverter = colorConverter;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each call creates a new brush from the wrapped converter's color.
            return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)this._colorConverter.Convert(value, targetType, parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
