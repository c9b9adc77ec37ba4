// Stand-in for GrapeCity.Drawing.TextOverflowType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public enum TextOverflowType
    {
        Ellipsis,
        Clip,
        Overflow,
    }
}
