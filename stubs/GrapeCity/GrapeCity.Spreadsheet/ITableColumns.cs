// Stand-in for GrapeCity.Spreadsheet.ITableColumns (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ITableColumns
    {
        global::GrapeCity.Spreadsheet.ITableColumn this[int index] { get; }
    }
}
