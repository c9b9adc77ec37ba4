// Stand-in for GrapeCity.Drawing.IGradientStopsItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public interface IGradientStopsItem
    {
        global::GrapeCity.Core.SchemeColor Color { get; }
        double Position { get; }
    }
}
