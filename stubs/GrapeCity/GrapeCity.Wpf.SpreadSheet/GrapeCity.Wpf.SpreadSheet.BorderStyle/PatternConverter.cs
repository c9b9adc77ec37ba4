// Stand-in for GrapeCity.Wpf.SpreadSheet.BorderStyle.PatternConverter (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.BorderStyle
{
    public class PatternConverter : global::System.Windows.Data.IValueConverter
    {
        public PatternConverter(global::System.Windows.Controls.Control spread) { }
        object global::System.Windows.Data.IValueConverter.Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture) => default!;
        object global::System.Windows.Data.IValueConverter.ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture) => default!;
    }
}
