// Stand-in for GrapeCity.Spreadsheet.IProcessAutoMergedCells_ReCheck (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IProcessAutoMergedCells_ReCheck
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.Reference this[int i] { get; set; }
    }
}
