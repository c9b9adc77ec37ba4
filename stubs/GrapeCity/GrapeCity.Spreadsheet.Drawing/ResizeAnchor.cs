// Stand-in for GrapeCity.Spreadsheet.Drawing.ResizeAnchor (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public enum ResizeAnchor
    {
        TopLeft,
        BottomRight,
        TopMiddle,
        TopRight,
        MiddleRight,
        BottomMiddle,
        BottomLeft,
        MiddleLeft,
        None,
        MiddleBottom,
        MiddleTop,
    }
}
