// Stand-in for GrapeCity.Spreadsheet.UndoSupport (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class UndoSupport
    {
        public global::GrapeCity.Spreadsheet.UndoSupport DoNothing { get; set; }
    }
}
