// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharBoxLiteral (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class CharBoxLiteral : global::CharBoxBase
    {
        public CharBoxLiteral(string arg0) { }
        public void m_flc() { }
        public void m_flb() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle AllBorderStyle { get; set; }
    }
}
