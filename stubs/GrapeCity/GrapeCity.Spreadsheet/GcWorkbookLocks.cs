// Stand-in for GrapeCity.Spreadsheet.GcWorkbookLocks (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    [System.Flags]
    public enum GcWorkbookLocks
    {
        Windows = 2,
        Structure = 1,
    }
}
