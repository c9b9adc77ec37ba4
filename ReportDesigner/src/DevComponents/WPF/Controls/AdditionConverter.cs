using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Converter used to add a fixed amount to an input value.
    /// </summary>
    public class AdditionConverter : IValueConverter
    {
        /// <summary>
        ///  Converts a source value to the specified target type.
        /// </summary>
        /// <returns>The converted value.</returns>
        /// <param name="value">The value to convert to the target type.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ( value == null )
            {
                // A null source gives a boxed int zero whatever the target type, and the parameter
                // is not added.
                return 0;
            }

            var sourceType = value.GetType();
            // Convert.ChangeType without a provider parses a string parameter, such as one written
            // in XAML, with the current thread culture, not the culture argument.
            var actualParameter = System.Convert.ChangeType(parameter, typeof(Double));

            // Types are matched exactly, so each branch below casts without checks.
            if ( sourceType == typeof(double) )
            {
                return (double)value + (double)actualParameter;
            }

            if ( sourceType == typeof(int) )
            {
                // The int source is widened, so the result is a double. For example, 5 plus 2.5
                // gives 7.5, not an int.
                return (int)value + (double)actualParameter;
            }

            if ( sourceType == typeof(Thickness) )
            {
                // The same amount goes on all four sides, and a negative parameter shrinks them.
                // For example, (1,2,3,4) plus 2 gives (3,4,5,6).
                Thickness t = (Thickness)value;
                var p = (double)actualParameter;
                return new Thickness(t.Left + p, t.Top + p, t.Right + p, t.Bottom + p);
            }

            if ( sourceType == typeof(CornerRadius) )
            {
                CornerRadius r = (CornerRadius)value;
                var p = (double)actualParameter;
                return new CornerRadius(r.TopLeft + p, r.TopRight + p, r.BottomRight + p, r.BottomLeft + p);
            }

            if ( sourceType == typeof(Point) )
            {
                Point r = (Point)value;
                var p = (double)actualParameter;
                return new Point(r.X + p, r.Y + p);
            }

            if ( sourceType == typeof(Size) )
            {
                Size r = (Size)value;
                var p = (double)actualParameter;
                return new Size(r.Width + p, r.Height + p);
            }

            if ( sourceType == typeof(Rect) )
            {
                Rect r = (Rect)value;
                var p = (double)actualParameter;
                return new Rect(r.Left + p, r.Top + p, r.Width + p, r.Height + p);
            }

            var method = "op_Add";
            var methodInfo = sourceType.GetMethod(method, BindingFlags.Static);
            if ( methodInfo != null )
            {
                return methodInfo.Invoke(null, new object[] { value, actualParameter });
            }

            // Any other source type fails the binding conversion with this exception.
            throw new InvalidOperationException($"Don't know how to add to object of type {sourceType}");
        }

        /// <summary>
        ///  Converting back is not supported.
        /// </summary>
        /// <returns>The converted value.</returns>
        /// <param name="value">The value to convert to the source type.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">Converter parameter.</param>
        /// <param name="culture">Culture.</param>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported, because the parameter is not subtracted back
            // out.
            throw new NotSupportedException();
        }
    }
}
