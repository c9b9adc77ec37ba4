// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.WrapConverter, the XAML converter resource of ColorPickerControl that
// hands each conversion to the converter the control sets at run time.
#nullable disable
using System;
using System.Globalization;
using System.Windows.Data;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public class WrapConverter : IValueConverter
    {
        public IValueConverter Converter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Converter != null ? Converter.Convert(value, targetType, parameter, culture) : value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Converter != null ? Converter.ConvertBack(value, targetType, parameter, culture) : value;
    }
}
