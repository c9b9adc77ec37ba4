// Stand-in for GrapeCity.Spreadsheet.Drawing.ShapeChangeType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public enum ShapeChangeType
    {
        None,
        Add,
        Remove,
        Move,
        Rotate,
    }
}
