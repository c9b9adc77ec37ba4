// Stand-in for GrapeCity.Spreadsheet.Drawing.WorksheetDrawing (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class WorksheetDrawing
    {
        public global::GrapeCity.Drawing.Rectangle GetRectangle(object arg0, object gcShape, bool arg2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.DrawingObject[] QueryPaintObjects(double x, double y, double right, double bottom) => default!;
        public int SelectedDrawingObjectCount { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.Shape[] SelectedDrawingObjects { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.Shape[] GetProcessingDrawingObjects() => default!;
        public bool ContainsSelectedDrawingObjects { get; set; }
        public void GetConnectionLocation(global::GrapeCity.Spreadsheet.Drawing.ConnectionShape gcShape, global::GrapeCity.Drawing.Rectangle bounds, out global::GrapeCity.Drawing.Point resizePoint, out global::GrapeCity.Drawing.Point unResizePoint) { resizePoint = default!; unResizePoint = default!; }
        public void DeSelectChildren(global::GrapeCity.Spreadsheet.Drawing.Shape gcShape, bool arg1, bool arg2) { }
        public void Deselect(global::GrapeCity.Spreadsheet.Drawing.Shape arg0, bool arg1, bool arg2) { }
        public bool IsAvailable() => default!;
        public global::GrapeCity.Drawing.Size GetReSizeRatio(global::GrapeCity.Spreadsheet.Drawing.Shape processingShape, global::GrapeCity.Spreadsheet.Drawing.ResizeAnchor resizeAnchor, ref global::GrapeCity.Drawing.Size adjust, bool arg3) => default!;
        public global::GrapeCity.Drawing.Rectangle GetResizeRectangle(global::GrapeCity.Spreadsheet.Drawing.Shape shape, global::GrapeCity.Drawing.Rectangle bounds, ref global::GrapeCity.Spreadsheet.Drawing.ResizeAnchor resizeAnchor, ref double ratioWidthValue, ref double ratioHeightValue, bool ctrlPress, bool arg6, bool arg7, bool arg8, bool arg9, double zoomScale, bool arg11) => default!;
        public void CorrectDrawingObjectRectangle(global::GrapeCity.Spreadsheet.Drawing.DrawingObject shape, ref global::GrapeCity.Drawing.Rectangle r) { }
        public void ClearCachePaintingLayout(global::GrapeCity.Spreadsheet.Drawing.Shape shape, bool arg1, bool arg2, bool arg3) { }
        public global::GrapeCity.Spreadsheet.Drawing.DrawingObject[] GetPrintableDrawingObjects(global::GrapeCity.Spreadsheet.Drawing.DrawingObject[] shapes) => default!;
        public void Select(global::GrapeCity.Spreadsheet.Drawing.GroupShape gcGroupShape) { }
        public void SelectNextDrawingObject(bool arg0, bool arg1, bool arg2) { }
        public void Select(global::GrapeCity.Spreadsheet.Drawing.Shape adornerShape, bool arg1, bool arg2, bool arg3, bool arg4) { }
        public global::GrapeCity.Spreadsheet.Drawing.IUnionRectangle GetUnionRectangle(global::GrapeCity.Spreadsheet.Drawing.DrawingObject[] shapes, int length, object displayFormulas) => default!;
    }
}
