// Stand-in for GrapeCity.Spreadsheet.DataValidationCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DataValidationCommand
    {
        public DataValidationCommand(global::GrapeCity.Spreadsheet.Worksheet activeSheet, global::GrapeCity.Spreadsheet.Reference[] rangeRefs, bool hasInvalidCell) { }
        public void Execute(global::GrapeCity.Spreadsheet.IWorkbook workbook) { }
        public DataValidationCommand(global::GrapeCity.Spreadsheet.Worksheet activeSheet, int contextRow, int contextColumn, global::GrapeCity.Spreadsheet.Reference[] rangeRefs, global::GrapeCity.Spreadsheet.DataValidationType dataValidationType, global::GrapeCity.Spreadsheet.DataValidationErrorStyle errorStyle, global::GrapeCity.Spreadsheet.DataValidationOperator dataValidationOperator, string formula1, string formula2, bool value, bool value2, bool value3, string text, string text2, bool value4, string text3, string text4, global::GrapeCity.Spreadsheet.ImeMode imeMode, bool hasInvalidCell) { }
    }
}
