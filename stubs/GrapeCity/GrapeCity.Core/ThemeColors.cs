// Stand-in for GrapeCity.Core.ThemeColors (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Core
{
    public enum ThemeColors
    {
        Text1,
    }
}
