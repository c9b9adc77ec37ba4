// Stand-in for GrapeCity.Spreadsheet.BuiltInDataValidation (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class BuiltInDataValidation : global::GrapeCity.Spreadsheet.DataValidation
    {
        public string GetFormula(bool arg0, int contextRow, int contextColumn) => default!;
        public bool? IgnoreBlank { get; set; }
        public bool InCellDropdown { get; set; }
        public bool? ShowInput { get; set; }
        public string InputTitle { get; set; }
        public string InputMessage { get; set; }
        public bool? ShowError { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
        public int IMEMode { get; set; }
        public static global::GrapeCity.Spreadsheet.DataRestrictions ParseInput(global::GrapeCity.Spreadsheet.Worksheet activeSheet, string value1, string arg2, int contextRow, int contextColumn, global::GrapeCity.Spreadsheet.DataValidationType @type, global::GrapeCity.Spreadsheet.DataValidationOperator op, out object first, out object first1, out object second, out object second1) { first = default!; first1 = default!; second = default!; second1 = default!; return default!; }
        public global::GrapeCity.Spreadsheet.DataValidationSuggestionList GetSuggestionList(int row, int column) => default!;
    }
}
