/*
 * Tells a binding whether the value's runtime type equals the parameter type exactly. Subclasses
 * don't match, and a null value or parameter gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public class ObjectIsTypeOfToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if(value == null)
                return false;
            // A parameter that isn't a Type stands for its own type, so 5 matches only Int32
            // values.
            Type type = parameter as Type;
            if(type == null && parameter != null)
                type = parameter.GetType();
            if(type != null)
                return value.GetType() == type;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
