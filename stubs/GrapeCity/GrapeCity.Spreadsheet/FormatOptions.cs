// Stand-in for GrapeCity.Spreadsheet.FormatOptions (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum FormatOptions
    {
        ConvertToText,
        AllowRichText,
        Date1904,
        None,
        RotatedText,
        ExcelDateTimeCompatible,
        PivotTableCell,
        CheckRawText,
        FormatDateTime,
        NoColor,
        MayUseOriginValueForEditing,
    }
}
