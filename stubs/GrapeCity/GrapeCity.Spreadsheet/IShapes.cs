// Stand-in for GrapeCity.Spreadsheet.IShapes (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IShapes
    {
        global::GrapeCity.Spreadsheet.IShapeRange SelectedShapes { get; }
        int Count { get; }
        global::GrapeCity.Spreadsheet.Drawing.IShape this[int arg0] { get; set; }
        int Length { get; }
        global::GrapeCity.Spreadsheet.IShapeRange Range(object[] shapes);
    }
}
