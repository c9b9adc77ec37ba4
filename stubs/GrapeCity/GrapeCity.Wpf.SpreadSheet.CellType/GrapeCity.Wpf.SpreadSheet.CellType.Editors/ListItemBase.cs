// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ListItemBase : global::System.Windows.Controls.Control
    {
        public bool IsActive { get; set; }
        public bool IsSelected { get; set; }
        public void Release() { }
        public void m_ezi() { }
    }
}
