// Stand-in for GrapeCity.Spreadsheet.ICell (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ICell
    {
    }
}
