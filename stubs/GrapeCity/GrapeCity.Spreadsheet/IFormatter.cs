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
        bool ContainsPercentage(int section = -1);
        global::System.Globalization.CultureInfo Culture { get; }
        string FormatCode { get; }
        bool IsDateGeneral();
        bool IsExportCustomizable();
        bool IsFormattedAsNumeric(double value);
        bool IsFormattedAsText(double value);
        bool IsFormattedAsText(object value);
        bool IsFormattedColorForNegativeValues();
        bool IsFormattedWithParenthesesForPositiveValues();
        bool Parse(string text, global::GrapeCity.Spreadsheet.NumberFormatConvertMode mode = default);
        bool ContainsNumberFormat(int section = -1);
        bool ContainsScientificFormat(int section = -1);
        int GetDecimalPartLength(int section = -1);
        object ParseText(string text);
        bool ContainsGroupSeparator(int section = -1);
        bool ContainsCurrencyFormat(int section = -1);
        bool ContainsDateFormat();
        bool ContainsTimeFormat();
        bool ContainsDateTimeFormat();
        bool ContainsFraction();
        global::GrapeCity.Spreadsheet.FormatResult Format(global::System.TimeSpan value, global::GrapeCity.Spreadsheet.FormatOptions formatOptions = default);
        global::GrapeCity.Spreadsheet.FormatResult Format(bool value, global::GrapeCity.Spreadsheet.FormatOptions formatOptions = default);
    }
}
