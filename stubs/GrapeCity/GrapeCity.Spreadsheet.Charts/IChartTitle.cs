// Stand-in for GrapeCity.Spreadsheet.Charts.IChartTitle (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IChartTitle
    {
        bool IncludeInLayout { get; set; }
    }
}
