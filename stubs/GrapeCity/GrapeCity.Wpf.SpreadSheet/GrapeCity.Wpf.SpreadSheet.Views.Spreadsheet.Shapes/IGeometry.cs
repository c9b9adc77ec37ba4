// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes.IGeometry (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    public interface IGeometry
    {
        bool Stroke { get; }
        void CubicBezierTo(global::GrapeCity.Drawing.Point control1, global::GrapeCity.Drawing.Point control2, global::GrapeCity.Drawing.Point end);
        void MoveTo(global::GrapeCity.Drawing.Point point);
        void QuadraticBezierTo(global::GrapeCity.Drawing.Point control, global::GrapeCity.Drawing.Point end);
        global::GrapeCity.Drawing.GeometryFillMode FillMode { get; set; }
    }
}
