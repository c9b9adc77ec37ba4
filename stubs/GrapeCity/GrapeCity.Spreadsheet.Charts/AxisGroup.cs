// Stand-in for GrapeCity.Spreadsheet.Charts.AxisGroup (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public enum AxisGroup
    {
        Primary,
        Secondary,
    }
}
