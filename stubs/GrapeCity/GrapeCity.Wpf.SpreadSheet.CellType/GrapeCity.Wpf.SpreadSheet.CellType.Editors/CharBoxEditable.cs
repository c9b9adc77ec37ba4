// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharBoxEditable (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class CharBoxEditable : global::CharBoxBase
    {
        public void UpdateContent() { }
        public void m_flc() { }
        public void m_flb() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle RightBorderStyle { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle LeftBorderStyle { get; set; }
    }
}
