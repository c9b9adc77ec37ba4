/*
 * Turns a collection of validation errors into display text for a one-way binding.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace GrapeCity.Wpf.SpreadSheet
{
    class ValidationErrorConverter : IValueConverter
    {
        /// <summary>
        /// Returns the first error's message. An empty collection, a null value or a value of any
        /// other type yields an empty string, so null reaches the target only when the first
        /// error's content is itself null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ObservableCollection<SpreadValidationError> spreadValidationErros)
            {
                if (spreadValidationErros.Count == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return spreadValidationErros[0].ErrorContent;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
