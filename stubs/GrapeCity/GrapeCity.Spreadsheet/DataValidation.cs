// Stand-in for GrapeCity.Spreadsheet.DataValidation (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DataValidation
    {
        public string ErrorMessage { get; set; }
        public string ErrorTitle { get; set; }
        public string InputMessage { get; set; }
        public string InputTitle { get; set; }
        public bool ShowError { get; set; }
        public bool ShowInput { get; set; }
        public int ReferenceCount { get; set; }
        public global::GrapeCity.Spreadsheet.Reference GetReference(int i) => default!;
        public global::GrapeCity.Spreadsheet.DataValidationType Type { get; set; }
        public global::GrapeCity.Spreadsheet.DataValidationOperator Operator { get; set; }
        public global::GrapeCity.Spreadsheet.DataValidationErrorStyle AlertStyle { get; set; }
    }
}
