// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskEnumerationField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class MaskEnumerationField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskField, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SpinnableField
    {
        public static readonly global::System.Windows.Input.RoutedUICommand DropListCommand = new global::System.Windows.Input.RoutedUICommand("DropListCommand", "DropListCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskEnumerationField));
        public int SpinIncrement { get; set; }
        public bool IsCompleted { get; set; }
        public string PatternValue { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldDropDownCombo FieldDropDown { get; set; }
        public MaskEnumerationField(string[] arg0) { }
        public global::GrapeCity.Windows.Text.OperationResult ApplyPattern() => default!;
    }
}
