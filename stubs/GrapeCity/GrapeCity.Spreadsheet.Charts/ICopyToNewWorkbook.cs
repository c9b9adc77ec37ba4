// Stand-in for GrapeCity.Spreadsheet.Charts.ICopyToNewWorkbook (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface ICopyToNewWorkbook
    {
        global::GrapeCity.Spreadsheet.Charts.IExecute2 Execute(global::GrapeCity.Spreadsheet.Workbook workbookInternal);
        void Undo(bool arg0);
    }
}
