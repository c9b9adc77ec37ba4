// Stand-in for GrapeCity.Spreadsheet.IShapeRange (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IShapeRange
    {
        bool Regroupable { get; }
        int Count { get; }
        global::GrapeCity.Spreadsheet.IIShapeRangeItem this[int i] { get; set; }
    }
}
