// Stand-in for GrapeCity.Spreadsheet.PatternType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum PatternType
    {
        Automatic,
        Solid,
        LinearGradient,
        RectangularGradient,
        Gray50,
        Gray75,
        Gray25,
        Horizontal,
        Vertical,
        Down,
        Up,
        Checker,
        SemiGray75,
        LightHorizontal,
        LightVertical,
        LightDown,
        LightUp,
        Grid,
        CrissCross,
        Gray16,
        Gray8,
        Gradient,
        None,
        DiagonalDown,
        DiagonalUp,
        GradientFill,
        StripeDiagonalUp,
    }
}
