// Stand-in for GrapeCity.Spreadsheet.Drawing.DrawingObject (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class DrawingObject : global::GrapeCity.Spreadsheet.Drawing.IShape
    {
        public global::GrapeCity.Spreadsheet.Drawing.DrawingObject Parent { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.DrawingObject Root { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.AnchorPoint StartAnchorPoint { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.AnchorPoint EndAnchorPoint { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.Placement Placement { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.WorksheetDrawing WorksheetDrawing { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.ICalculateRect CalculateRect(global::System.Windows.Controls.Panel arg0, global::GrapeCity.Spreadsheet.Drawing.DrawingObject shape, global::GrapeCity.Drawing.Rectangle arg2, double parentOffset) => default!;
        public global::GrapeCity.Spreadsheet.Drawing.IVisualElement VisualElement { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.ShapeType Type { get; set; }
        global::GrapeCity.Spreadsheet.Drawing.IThreeD global::GrapeCity.Spreadsheet.Drawing.IShape.ThreeD { get => default!; }
        void global::GrapeCity.Spreadsheet.Drawing.IShape.Select(bool arg0) { }
        global::GrapeCity.Spreadsheet.Drawing.IConnectorFormat global::GrapeCity.Spreadsheet.Drawing.IShape.ConnectorFormat { get => default!; }
        global::GrapeCity.Spreadsheet.Drawing.ITextFrame global::GrapeCity.Spreadsheet.Drawing.IShape.TextFrame { get => default!; }
        void global::GrapeCity.Spreadsheet.Drawing.IShape.SetShapesDefaultProperties() { }
        void global::GrapeCity.Spreadsheet.Drawing.IShape.Unselect() { }
        double global::GrapeCity.Spreadsheet.Drawing.IShape.Left { get => default!; set { } }
        double global::GrapeCity.Spreadsheet.Drawing.IShape.Height { get => default!; set { } }
        double global::GrapeCity.Spreadsheet.Drawing.IShape.Width { get => default!; set { } }
        double global::GrapeCity.Spreadsheet.Drawing.IShape.Top { get => default!; set { } }
    }
}
