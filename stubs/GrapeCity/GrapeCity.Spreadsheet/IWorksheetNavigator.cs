// Stand-in for GrapeCity.Spreadsheet.IWorksheetNavigator (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorksheetNavigator
    {
        int NextRow(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row);
        int NextColumn(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int column);
        int PreviousRow(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row);
        int PreviousColumn(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int column);
    }
}
