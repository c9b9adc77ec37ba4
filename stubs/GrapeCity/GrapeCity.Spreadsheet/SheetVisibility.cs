// Stand-in for GrapeCity.Spreadsheet.SheetVisibility (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum SheetVisibility
    {
        Visible,
        Hidden,
    }
}
