// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateLiteralField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class DateLiteralField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateField
    {
        public DateLiteralField(string s = default) { }
        public static readonly global::System.Windows.DependencyProperty TextProperty = global::System.Windows.DependencyProperty.RegisterAttached("Text", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateLiteralField));
    }
}
