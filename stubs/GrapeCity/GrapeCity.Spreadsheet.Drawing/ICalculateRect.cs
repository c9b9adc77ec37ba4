// Stand-in for GrapeCity.Spreadsheet.Drawing.ICalculateRect (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface ICalculateRect
    {
        double X { get; }
        double Y { get; }
        double Width { get; }
        double Height { get; }
    }
}
