using System;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Converts gradient brush with vertical direction to horizontal one and vice verca.
    /// <para>
    /// This is often used in conjuction with RotateTransform to rotate flipped template
    /// back to its original direction.
    /// </para>
    /// </summary>
    public class ReverseBrushOrientationValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts brush to flipped one.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a LinearGradientBrush is passed through unchanged.
            var reverseValue = ReverseBrush(value as LinearGradientBrush) ?? value;
            return reverseValue;
        }

        /// <summary>
        /// Converts flipped brush back to original.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Swapping X and Y is its own inverse, so converting back is the same operation.
            return ReverseBrush(value as LinearGradientBrush) ?? value;
        }

        private static object ReverseBrush(LinearGradientBrush brush)
        {
            if (brush == null)
                return null;

            // The clone is changed, never the source brush, which may be shared or frozen.
            var retValue = brush.Clone();
            // Swapping coordinates mirrors the gradient across the diagonal, e.g. StartPoint (0,0)
            // EndPoint (0,1) top-to-bottom becomes (0,0)-(1,0) left-to-right.
            retValue.StartPoint = new Point(brush.StartPoint.Y, brush.StartPoint.X);
            retValue.EndPoint = new Point(brush.EndPoint.Y, brush.EndPoint.X);
            return retValue;
        }
    }
}
