// Stand-in for GrapeCity.Spreadsheet.IGradient (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IGradient
    {
        global::GrapeCity.Spreadsheet.IColorStops ColorStops { get; }
        float Degree { get; set; }
    }
}
