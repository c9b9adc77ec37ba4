// Stand-in for GrapeCity.Spreadsheet.IAreas (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IAreas
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.IRange this[int areaIndex] { get; set; }
    }
}
