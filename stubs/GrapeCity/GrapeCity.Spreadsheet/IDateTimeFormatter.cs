// Stand-in for GrapeCity.Spreadsheet.IDateTimeFormatter (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IDateTimeFormatter
    {
        global::GrapeCity.Spreadsheet.ICulture Culture { get; }
        global::GrapeCity.Spreadsheet.FormatResult Format(object filterValue, global::GrapeCity.Spreadsheet.FormatOptions formatOptions);
    }
}
