// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDecimalSeparatorField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class NumberDecimalSeparatorField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberField
    {
        public object SeparatorDisplayText { get; set; }
        public static readonly global::System.Windows.DependencyProperty DecimalSeparatorProperty = global::System.Windows.DependencyProperty.RegisterAttached("DecimalSeparator", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDecimalSeparatorField));
        public string RenderedText { get; set; }
    }
}
