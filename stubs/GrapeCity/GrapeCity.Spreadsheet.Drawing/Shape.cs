// Stand-in for GrapeCity.Spreadsheet.Drawing.Shape (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class Shape : global::GrapeCity.Spreadsheet.Drawing.DrawingObject, global::GrapeCity.Spreadsheet.Drawing.IShape
    {
        public global::GrapeCity.Spreadsheet.Drawing.IFindChartShape FindChartShape(bool arg0) => default!;
        public bool Selectable { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.DrawingObject Parent { get; set; }
        public bool UseXAsZ { get; set; }
        public bool Selected { get; set; }
        public bool ShowSelection { get; set; }
        public bool HorizontalFlip { get; set; }
        public bool VerticalFlip { get; set; }
        public int Rotation { get; set; }
        public global::GrapeCity.Drawing.Brush Brush { get; set; }
        public object VisualElement { get; set; }
        public bool IsAssignedAction() => default!;
        public bool Connector { get; set; }
        public object ParentGroup { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.Shape Root { get; set; }
        public object ShapeProperties { get; set; }
        public bool IsAlive { get; set; }
        public bool Visible { get; set; }
        public bool LockAspectRatio { get; set; }
        public bool ShowResizingPreview() => default!;
        public bool CanRotate { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.WorksheetDrawing WorksheetDrawing { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.IConnectors Connectors { get; set; }
        public bool? CanEditText { get; set; }
        public global::GrapeCity.Drawing.Rectangle GetTextRectangle(global::GrapeCity.Drawing.Rectangle shapeRect, double zoom) => default!;
        public bool WordWrap { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.ITextFont TextFont { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.Moving CanMove { get; set; }
        public bool LockedText { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.ShapeType Type { get; set; }
        public global::System.Windows.Controls.Panel DrawShape(global::GrapeCity.Spreadsheet.IWorkbook workbook, global::System.Windows.Controls.Panel owner, double size) => default!;
        public global::GrapeCity.Drawing.Brush GetDefaultTextFill() => default!;
        public global::GrapeCity.Spreadsheet.Drawing.ResizeModes CanSize { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.IConnectionSiteLocation GetConnectionSiteLocation(int index, global::GrapeCity.Drawing.Rectangle shapeRect) => default!;
        public bool ShowRotation { get; set; }
        public global::System.Windows.Controls.Panel DrawShape(global::GrapeCity.Spreadsheet.IWorkbook workbook, global::System.Windows.Controls.Panel owner, global::GrapeCity.Drawing.Size size) => default!;
    }
}
