// Stand-in for GrapeCity.Spreadsheet.ShapeAdjustHandle (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ShapeAdjustHandle
    {
        public global::GrapeCity.Spreadsheet.ILocation Location { get; set; }
        public double Minimum1 { get; set; }
        public double Minimum2 { get; set; }
        public double Maximum1 { get; set; }
        public double Maximum2 { get; set; }
        public void GetValues(out double shapeAdjustHandleFirstValue, out double shapeAdjustHandleSecondValue) { shapeAdjustHandleFirstValue = default!; shapeAdjustHandleSecondValue = default!; }
        public global::GrapeCity.Spreadsheet.IShapeBase Shape { get; set; }
        public void SetFirstValue(double x) { }
        public void SetSecondValue(double y) { }
        public global::GrapeCity.Drawing.Point GetLocation(double minimum1, double minimum2) => default!;
        public global::GrapeCity.Spreadsheet.ShapeAdjustHandleType Type { get; set; }
    }
}
