// Stand-in for GrapeCity.Drawing.IBounds (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public interface IBounds
    {
        double X { get; }
        double Y { get; }
        double Width { get; }
        double Height { get; }
    }
}
