// Stand-in for GrapeCity.Spreadsheet.BordersIndex (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum BordersIndex
    {
        EdgeLeft,
        Left,
        Right,
        Top,
        Bottom,
        InsideHorizontal,
        DiagonalUp,
        DiagonalDown,
        InsideVertical,
        EdgeBottom,
        EdgeTop,
        EdgeRight,
    }
}
