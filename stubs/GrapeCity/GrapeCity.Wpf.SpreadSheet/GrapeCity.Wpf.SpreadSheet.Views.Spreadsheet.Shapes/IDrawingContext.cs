// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes.IDrawingContext (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    public interface IDrawingContext
    {
        double DpiX { get; }
        double ZoomScale { get; }
        void DrawBorder(global::GrapeCity.Spreadsheet.BorderLine borderLine, double x, double y, double x2, double y2);
        global::GrapeCity.Spreadsheet.IWorkbook Workbook { get; }
    }
}
