// Stand-in for GrapeCity.Windows.Views.Documents.Undo (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Views.Documents
{
    public class Undo
    {
        public bool CanUndo { get; set; }
        public void m_vh() { }
        internal void m_vi(global::EditAction paste, int arg1, int length2, string value) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.UndoAction m_vj() => default!;
    }
}
