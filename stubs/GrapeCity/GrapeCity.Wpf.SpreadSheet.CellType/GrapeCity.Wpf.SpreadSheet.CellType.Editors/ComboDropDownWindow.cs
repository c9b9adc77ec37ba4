// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ComboDropDownWindow (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ComboDropDownWindow : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownWindow
    {
        public void m_det(global::System.Windows.Input.KeyEventArgs e) { }
        public void m_deu(global::System.Windows.Input.MouseButtonEventArgs e) { }
        public void m_dev(global::System.Windows.Input.MouseButtonEventArgs e) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_t p_t { get; set; }
    }
}
