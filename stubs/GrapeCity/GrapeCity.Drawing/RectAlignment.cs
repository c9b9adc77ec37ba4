// Stand-in for GrapeCity.Drawing.RectAlignment (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public enum RectAlignment
    {
        Bottom,
        BottomLeft,
        BottomRight,
        Center,
        Left,
        Right,
        Top,
        TopLeft,
        TopRight,
    }
}
