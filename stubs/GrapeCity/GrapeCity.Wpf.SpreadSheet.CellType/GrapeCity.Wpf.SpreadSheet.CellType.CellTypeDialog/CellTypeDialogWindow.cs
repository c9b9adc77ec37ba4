// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CellTypeDialogWindow (class), a type of the maker's input-control library that no part of 015 holds (compiled into 015's assembly): declarations written from the callers in the report designer (020, HomeRibbonTabItem.ShowCellTypeDialog); not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    public class CellTypeDialogWindow : global::System.Windows.Window
    {
        public global::GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CellTypeControl DialogControl { get; set; }
    }
}
