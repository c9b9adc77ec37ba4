// Stand-in for GrapeCity.Spreadsheet.StyleFormatApplyment (enum, flags) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    [global::System.Flags]
    public enum StyleFormatApplyment
    {
        None = 0,
        NumberFormat = 1,
        Alignment = 2,
        Font = 4,
        Border = 8,
        Fill = 16,
        Protection = 32,
    }
}
