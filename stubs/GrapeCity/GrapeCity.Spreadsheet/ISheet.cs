// Stand-in for GrapeCity.Spreadsheet.ISheet (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ISheet
    {
        string Name { get; set; }
        void Activate();
        global::GrapeCity.Spreadsheet.IRange ActiveCell { get; }
        global::GrapeCity.Spreadsheet.IRange Selection { get; }
        global::GrapeCity.Spreadsheet.Printing.IPageSetup PageSetup { get; }
        global::GrapeCity.Spreadsheet.ProtectionMode ProtectionMode { get; }
        global::GrapeCity.Spreadsheet.WorksheetType Type { get; }
        global::GrapeCity.Spreadsheet.SheetVisibility Visible { get; set; }
    }
}
