// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CellTypeControl (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in the report designer (ReportDesigner, HomeRibbonTabItem.ShowCellTypeDialog); not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    public class CellTypeControl : global::System.Windows.Controls.UserControl
    {
        public CellTypeControl(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, bool isButton, global::System.Type cellType) { }
    }
}
