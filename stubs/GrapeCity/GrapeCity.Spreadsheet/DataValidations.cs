// Stand-in for GrapeCity.Spreadsheet.DataValidations (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DataValidations
    {
        public global::GrapeCity.Spreadsheet.DataValidation this[int row, int column] { get => default!; set { } }
        public global::System.Collections.Generic.IEnumerable<global::GrapeCity.Spreadsheet.IDumpConditionsItem> DumpConditions(int row, int column, int row2, int column2) => default!;
        public global::GrapeCity.Spreadsheet.IDataValidationsAdd Add(global::GrapeCity.Spreadsheet.Reference[] rangeRefs, global::GrapeCity.Spreadsheet.DataValidationType @type, global::GrapeCity.Spreadsheet.DataValidationErrorStyle errorStyle, global::GrapeCity.Spreadsheet.DataValidationOperator @operator, string formula1, string formula2) => default!;
        public global::GrapeCity.Spreadsheet.IExecute Execute(int row, int column, object arg2) => default!;
    }
}
