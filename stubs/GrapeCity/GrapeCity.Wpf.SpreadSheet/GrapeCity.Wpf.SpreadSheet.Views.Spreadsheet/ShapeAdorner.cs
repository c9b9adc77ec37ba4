// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ShapeAdorner (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class ShapeAdorner : global::System.Windows.Controls.Canvas
    {
        public void Hide() { }
        internal ShapeAdorner(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ShapesLayer arg0, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes.WpfVisualShape visualShape, bool arg2) { }
        public void ApplyTransform(global::GrapeCity.Drawing.Rectangle bounds) { }
        public global::GrapeCity.Spreadsheet.Drawing.Shape GcShape { get; set; }
        public bool IsGroup { get; set; }
        public global::GrapeCity.Spreadsheet.VisualShape VisualShape { get; set; }
        public void Show(bool connectionSiteOnly) { }
        public void UpdateAdjustmentPoints() { }
        public void UpdateResizeCursor() { }
    }
}
