// Stand-in for GrapeCity.Spreadsheet.IO.OpenXml.ImportOptions (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.IO.OpenXml
{
    public enum ImportOptions
    {
        NONE,
        DoNotCompress,
        TruncateEmptyRowsAndColumns,
    }
}
