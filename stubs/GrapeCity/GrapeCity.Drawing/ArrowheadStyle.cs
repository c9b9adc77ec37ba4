// Stand-in for GrapeCity.Drawing.ArrowheadStyle (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public enum ArrowheadStyle
    {
        NoAnchor,
        OpenArrow,
        Triangle,
        Stealth,
        Diamond,
        Oval,
        Open,
        None,
        Triange,
        Arrow,
    }
}
