// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.BaseAdornerElement (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class BaseAdornerElement : global::System.Windows.FrameworkElement
    {
        public BaseAdornerElement(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ShapeAdorner shapeAdorner) { }
        protected internal virtual global::System.Windows.Rect Bounds { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.Shape GcShape { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes.WpfVisualShape VisualShape { get; set; }
        public static float MOVING_SIZE { get; set; }
        public static float DISTANCE_FROM_RECT { get; set; }
        public static double MIN_SIZE_PROCESS { get; set; }
        public void CancelAction() { }
        public bool Visible { get; set; }
        protected double _lastMouseX;
        protected double _lastMouseY;
        protected bool _isPress;
        internal global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ShapesLayer ShapesLayer { get; set; }
        public bool OvercamePrecision { get; set; }
        protected global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.IBaseAdornerElementValue _shapeAdorner;
        public void Rotate(double arg0, ref global::GrapeCity.Drawing.Point point3, ref global::GrapeCity.Drawing.Point point) { }
    }
}
