// Stand-in for GrapeCity.Spreadsheet.SheetActivateEventArgs (class) of the spreadsheet engine: declarations written from the callers in Valrebex.WPF.Views; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class SheetActivateEventArgs : global::System.EventArgs
    {
        public global::GrapeCity.Spreadsheet.ISheet Sheet { get; set; }
    }
}
