// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxEditElement (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ListBoxEditElement
    {
        public global::System.Collections.Generic.IEnumerable<object> ItemsSource { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IListBoxEditElementItems Items { get; set; }
        public void GenerateColumns() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IColumns Columns { get; set; }
    }
}
