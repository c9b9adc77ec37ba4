// Stand-in for GrapeCity.Spreadsheet.IFormatter (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IFormatter
    {
        global::GrapeCity.Spreadsheet.FormatResult Format(string text, global::GrapeCity.Spreadsheet.FormatOptions formatOptions = default);
        bool IsGeneral();
        bool IsFormattedWithDBNum();
        global::GrapeCity.Spreadsheet.FormatResult Format(object text, global::GrapeCity.Spreadsheet.FormatOptions formatOptions = default);
        global::GrapeCity.Spreadsheet.FormatResult Format(double text, global::GrapeCity.Spreadsheet.FormatOptions formatOptions = default);
        global::GrapeCity.Spreadsheet.FormatResult Format(global::System.DateTime text, global::GrapeCity.Spreadsheet.FormatOptions formatOptions = default);
        int SectionCount { get; }
        bool ContainsPercentage();
    }
}
