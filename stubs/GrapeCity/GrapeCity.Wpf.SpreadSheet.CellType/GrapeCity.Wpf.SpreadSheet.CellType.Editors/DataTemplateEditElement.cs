// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DataTemplateEditElement (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class DataTemplateEditElement : global::System.Windows.FrameworkElement
    {
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValueContext p_cxs { get; set; }
        public object Content { get; set; }
        public void m_cxr(bool arg0) { }
        public void m_cxq() { }
    }
}
