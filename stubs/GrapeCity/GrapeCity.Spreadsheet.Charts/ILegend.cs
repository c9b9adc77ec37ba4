// Stand-in for GrapeCity.Spreadsheet.Charts.ILegend (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface ILegend
    {
        global::GrapeCity.Spreadsheet.Charts.LegendPosition Position { get; set; }
    }
}
