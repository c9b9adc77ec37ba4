// Stand-in for GrapeCity.Drawing.DashStyle (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public enum DashStyle
    {
        Solid,
        RoundDot,
        SquareDot,
        Dash,
        LongDash,
        DashDot,
        LongDashDot,
        LongDashDotDot,
        Dot,
        SquareDash,
        LargeDash,
        SquareDashDot,
        LargeDashDot,
        SquareDashDotDot,
        LargeDashDotDot,
        Custom,
    }
}
