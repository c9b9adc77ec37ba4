// Stand-in for GrapeCity.Wpf.SpreadSheet.UI.Commands.NewDataRowCellEditCommand (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.UI.Commands
{
    public class NewDataRowCellEditCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        internal NewDataRowCellEditCommand(global::GrapeCity.Wpf.SpreadSheet.UI.WpfWorksheet sheet, object col, object col2, global::GrapeCity.Wpf.SpreadSheet.CellType.EditingData data) { }
    }
}
