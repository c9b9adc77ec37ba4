// Stand-in for GrapeCity.Spreadsheet.ISort (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ISort
    {
        global::GrapeCity.Spreadsheet.ISortFields SortFields { get; }
        global::GrapeCity.Spreadsheet.SortOrientation Orientation { get; set; }
    }
}
