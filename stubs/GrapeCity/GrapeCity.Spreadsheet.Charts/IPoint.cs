// Stand-in for GrapeCity.Spreadsheet.Charts.IPoint (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IPoint
    {
        bool ShowDataLabel { get; set; }
    }
}
