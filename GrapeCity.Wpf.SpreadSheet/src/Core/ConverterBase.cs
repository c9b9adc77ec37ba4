using System;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Markup;
using System.Globalization;

namespace GrapeCity.Wpf.SpreadSheet.Core
{
    /// <summary>
    /// Defines a converter base class that implements the <see cref="IValueConverter"/> interface.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class ConverterBase<T, K> : IValueConverter
    {
        #region Method

        /// <summary>
        /// Converts the value of a binding source to a target value for a binding target.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value with a non-nullable K, or a value of another type, throws here.
            // targetType, parameter and culture are ignored.
            K v = (K)value;
            return ConvertCore(ref v);
        }

        /// <summary>
        /// Converts a value from the target type back to the binding source type.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding source to be converted back to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work; a two-way binding throws when it writes back.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts value.
        /// </summary>
        public virtual T ConvertCore(K value)
        {
            // The ref overload gets a copy of the argument, so changes it makes through ref never
            // reach this caller.
            return ConvertCore(ref value);
        }

        /// <summary>
        /// Converts value.
        /// </summary>
        public abstract T ConvertCore(ref K value);

        #endregion
    }
}
