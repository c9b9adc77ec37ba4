// Stand-in for GrapeCity.Spreadsheet.IIShapeRangeItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IIShapeRangeItem
    {
        object ParentGroup { get; }
        global::GrapeCity.Spreadsheet.Drawing.ShapeType Type { get; }
        bool Selected { get; set; }
    }
}
