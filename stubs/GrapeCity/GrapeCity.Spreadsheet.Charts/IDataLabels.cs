// Stand-in for GrapeCity.Spreadsheet.Charts.IDataLabels (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IDataLabels
    {
        global::GrapeCity.Spreadsheet.Charts.DataLabelPosition Position { get; set; }
        global::GrapeCity.Spreadsheet.Charts.IDataLabel this[int index] { get; }
    }
}
