// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValueContext (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ValueContext
    {
        public object Value { get; set; }
        public void m_cxy(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row, int column, bool arg3) { }
    }
}
