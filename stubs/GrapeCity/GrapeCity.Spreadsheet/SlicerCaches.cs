// Stand-in for GrapeCity.Spreadsheet.SlicerCaches (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class SlicerCaches
    {
        public int Count { get; }
        public global::GrapeCity.Spreadsheet.SlicerCache this[int index] => default!;
    }
}
