// Stand-in for GrapeCity.Spreadsheet.Charts.IDataLabel (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IDataLabel
    {
        global::GrapeCity.Spreadsheet.Charts.DataLabelPosition Position { get; set; }
    }
}
