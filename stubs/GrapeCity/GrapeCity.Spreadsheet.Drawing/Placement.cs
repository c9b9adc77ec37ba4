// Stand-in for GrapeCity.Spreadsheet.Drawing.Placement (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public enum Placement
    {
        MoveAndSize,
        MoveOnly,
        Absolute,
        FreeFloating,
        Move,
    }
}
