// Stand-in for GrapeCity.Spreadsheet.Charts.Position (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public enum Position
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
    }
}
