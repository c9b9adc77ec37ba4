// Stand-in for GrapeCity.Spreadsheet.IDataValidationsAdd (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IDataValidationsAdd
    {
        bool IgnoreBlank { get; set; }
        bool InCellDropdown { get; set; }
        bool ShowInput { get; set; }
        string InputTitle { get; set; }
        string InputMessage { get; set; }
        bool ShowError { get; set; }
        string ErrorTitle { get; set; }
        string ErrorMessage { get; set; }
        global::GrapeCity.Spreadsheet.ImeMode IMEMode { get; set; }
    }
}
