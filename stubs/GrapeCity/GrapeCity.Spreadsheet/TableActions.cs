// Stand-in for GrapeCity.Spreadsheet.TableActions (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum TableActions
    {
        ShowHeaders,
        ShowTotals,
        ShowTableStyleRowStripes,
        ShowTableStyleColumnStripes,
        ShowTableStyleFirstColumn,
        ShowTableStyleLastColumn,
        FilterButton,
    }
}
