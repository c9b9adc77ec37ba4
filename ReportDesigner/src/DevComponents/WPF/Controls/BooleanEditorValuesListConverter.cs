/*
 * Turns a property grid property that has a boolean editor descriptor into the choices a boolean
 * editor offers, pairing each value with its display text; conversion runs one way only.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    // return List<Tuple<bool?, string>>
    // Item1 -> value
    // Item2 -> dislay name
    internal class BooleanEditorValuesListConverter : IValueConverter
    {
        /// <summary>
        /// Returns null unless value is a PropertyGridProperty whose EditorDescriptor is a
        /// BooleanEditorDescriptor.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var property = value as PropertyGridProperty;
            if (property == null)
            {
                return null;
            }

            var descriptor = property.EditorDescriptor as BooleanEditorDescriptor;
            if (descriptor == null)
            {
                return null;
            }

            var result = new List<Tuple<bool?, string>>();
            // A nullable property gets a leading null entry, so the list holds three items;
            // otherwise it holds two, true then false.
            if (property.IsNullable)
            {
				result.Add(new Tuple<bool?, string>(null, descriptor.NullValueDisplayString));
            }
			result.Add(new Tuple<bool?, string>(true, descriptor.DisplayNameTrue));
			result.Add(new Tuple<bool?, string>(false, descriptor.DisplayNameFalse));

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
