// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.CollectionEditor (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    public class CollectionEditor : global::System.Windows.Controls.UserControl
    {
        public global::System.Windows.Controls.ComboBox selectCombo { get; set; }
        public global::System.Collections.IList Collection { get; set; }
        public global::System.Windows.Controls.ListBox itemList { get; set; }
        public bool CollectionLayoutModify { get; set; }
        public void DetachedItemListSelectionChangedEvent() { }
        public void AttachedItemListSelectionChangedEvent() { }
    }
}
