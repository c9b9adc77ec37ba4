// Stand-in for GrapeCity.Spreadsheet.PivotTables.LayoutRowType (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public enum LayoutRowType
    {
        CompactRow,
        OutlineRow,
        TabularRow,
    }
}
