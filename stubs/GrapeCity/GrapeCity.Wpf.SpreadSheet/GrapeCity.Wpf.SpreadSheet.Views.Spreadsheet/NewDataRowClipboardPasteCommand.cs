// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.NewDataRowClipboardPasteCommand (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class NewDataRowClipboardPasteCommand
    {
        internal NewDataRowClipboardPasteCommand(global::GrapeCity.Wpf.SpreadSheet.UI.WpfWorksheet sheet, int arg1, int arg2, int column) { }
    }
}
