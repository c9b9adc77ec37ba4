// Stand-in for GrapeCity.Spreadsheet.Printing.IMergeCellSupport (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Printing
{
    public interface IMergeCellSupport
    {
        bool FindMergedCell(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, out global::GrapeCity.Spreadsheet.Reference mergedCell, out bool isAutoMergeCell);
    }
}
