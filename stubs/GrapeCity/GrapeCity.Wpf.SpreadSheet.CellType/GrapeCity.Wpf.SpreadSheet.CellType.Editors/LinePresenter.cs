// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.LinePresenter (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class LinePresenter : global::System.Windows.UIElement
    {
        public void BeginRefresh() { }
        public void SetBounds(global::System.Windows.Rect arg0) { }
        public void EndRefresh() { }
        public void AddLine(double arg0, double topEdge, double lineLength, global::System.Windows.Controls.Orientation vertical, global::System.Windows.Media.Brush verticalGridLineBrush, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle verticalGridLineStyle) { }
        public void AddClipOutRegion(global::System.Windows.Rect arg0) { }
    }
}
