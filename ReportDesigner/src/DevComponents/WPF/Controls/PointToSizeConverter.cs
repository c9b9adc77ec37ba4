/*
 * Value converter from Point to Size, with Width taking X and Height taking Y, and back from Size
 * to Point the same way.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace DevComponents.WPF.Controls
{
    public class PointToSizeConverter : IValueConverter
    {
        // Methods
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return new Point(0.0, 0.0);
            }
            // Size rejects negative sides, so a point such as (3, -1) makes this throw
            // ArgumentException.
            Point point = (Point)value;
            return new Size(point.X, point.Y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Size size = (Size)value;
            return new Point(size.Width, size.Height);
        }
    }
}
