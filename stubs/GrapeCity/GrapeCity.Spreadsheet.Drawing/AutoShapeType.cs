// Stand-in for GrapeCity.Spreadsheet.Drawing.AutoShapeType (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public enum AutoShapeType
    {
        WedgeRoundRectCallout,
    }
}
