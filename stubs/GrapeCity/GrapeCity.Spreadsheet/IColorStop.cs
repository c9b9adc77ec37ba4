// Stand-in for GrapeCity.Spreadsheet.IColorStop (interface) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IColorStop
    {
        double Position { get; set; }
        global::GrapeCity.Spreadsheet.Color Color { get; set; }
    }
}
