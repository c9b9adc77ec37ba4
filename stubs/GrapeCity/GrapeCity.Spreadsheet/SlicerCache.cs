// Stand-in for GrapeCity.Spreadsheet.SlicerCache (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class SlicerCache
    {
        public global::GrapeCity.Spreadsheet.Table ListObject { get; set; }
    }
}
