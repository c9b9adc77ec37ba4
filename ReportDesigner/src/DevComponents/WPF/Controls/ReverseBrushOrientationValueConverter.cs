/*
 * Value converter that swaps the X and Y of a LinearGradientBrush's start and end points, turning
 * a horizontal gradient vertical and back; any other value, including null, passes through
 * unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Reverses the orientation of a LinearGradientBrush
    /// </summary>
    public class ReverseBrushOrientationValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ReverseBrush(value as LinearGradientBrush) ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ReverseBrush(value as LinearGradientBrush) ?? value;
        }

        private static object ReverseBrush(LinearGradientBrush brush)
        {
            if (brush == null) return null;
            // Works on a clone so the bound brush is left untouched; the clone is modifiable even
            // when the source is frozen.
            var newBrush = brush.Clone();

            // Swapping X and Y mirrors across the diagonal: Start (0,0), End (1,0) becomes Start
            // (0,0), End (0,1).
            newBrush.StartPoint = new System.Windows.Point(brush.StartPoint.Y, brush.StartPoint.X);
            newBrush.EndPoint = new System.Windows.Point(brush.EndPoint.Y, brush.EndPoint.X);


            return newBrush;
        }

        #endregion


    }
}
