// Stand-in for GrapeCity.Spreadsheet.AboveBelow (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum AboveBelow
    {
        AboveStdDev,
        BelowStdDev,
        Above,
        Below,
        EqualAboveAverage,
        EqualBelowAverage,
    }
}
