// Stand-in for GrapeCity.Spreadsheet.IWorkbookDefaultTableStyle (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorkbookDefaultTableStyle
    {
        global::GrapeCity.Spreadsheet.IName Name { get; }
    }
}
