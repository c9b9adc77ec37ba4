// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayFieldBrushState (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class DisplayFieldBrushState : global::System.Windows.UIElement
    {
        public void InvalidateContent() { }
        public DisplayFieldBrushState(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field) { }
        internal virtual global::System.Windows.Media.Brush ForegroundBrush { get; set; }
        public void m_vu() { }
        public void m_vw() { }
    }
}
