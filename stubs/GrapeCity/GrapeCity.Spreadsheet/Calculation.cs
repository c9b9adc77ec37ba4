// Stand-in for GrapeCity.Spreadsheet.Calculation (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum Calculation
    {
        Auto,
        Manual,
        None,
    }
}
