// Stand-in for GrapeCity.Spreadsheet.SchemeThemeColors (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum SchemeThemeColors
    {
        Background1,
        Text1,
        Accent1,
        Accent2,
        Accent3,
        Accent4,
        Accent5,
        Accent6,
    }
}
