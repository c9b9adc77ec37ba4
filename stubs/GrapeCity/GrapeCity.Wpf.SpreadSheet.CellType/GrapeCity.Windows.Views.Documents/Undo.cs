// Stand-in for GrapeCity.Windows.Views.Documents.Undo (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Views.Documents
{
    public class Undo
    {
        public bool CanUndo { get; set; }
        public void m_vh() { }
        internal void RecordEdit(global::EditAction action, int position, int length, string text) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.UndoAction m_vj() => default!;
    }
}
