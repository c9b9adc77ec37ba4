// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.UndoAction (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class UndoAction
    {
        public int p_vm { get; set; }
        public int p_ts { get; set; }
        internal global::EditAction p_vb { get; set; }
        public string Text { get; set; }
    }
}
