// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDecimalSeparatorDisplayField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class NumberDecimalSeparatorDisplayField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayField
    {
        public object DecimalSeparator { get; set; }
        public static readonly global::System.Windows.DependencyProperty DecimalSeparatorProperty = global::System.Windows.DependencyProperty.RegisterAttached("DecimalSeparator", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDecimalSeparatorDisplayField));
        internal override bool IsInteractive { get => default!; }
    }
}
