// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ListBoxDropdownPopup (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class ListBoxDropdownPopup : global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.DropdownPopup
    {
        public global::System.Windows.Controls.ListBox ListBox { get; set; }
        public event global::System.EventHandler Closed;
        public event global::System.EventHandler Opened;
        public void Show(global::System.Windows.Controls.Button filterButton, global::System.Windows.Point arg1) { }
        public int SelectedIndex { get; set; }
        public global::System.Windows.Controls.ListBox Child { get; set; }
    }
}
