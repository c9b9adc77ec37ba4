// Stand-in for GrapeCity.Spreadsheet.Charts.ErrorBarType (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public enum ErrorBarType
    {
        None,
        StandardError,
        Percentage,
        StandardDeviation,
    }
}
