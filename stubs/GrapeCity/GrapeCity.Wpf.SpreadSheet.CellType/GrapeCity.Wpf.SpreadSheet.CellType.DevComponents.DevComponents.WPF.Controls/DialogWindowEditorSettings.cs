// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.DialogWindowEditorSettings (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class DialogWindowEditorSettings : global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.EditorSettings
    {
        public bool CreateNewIfNull { get; set; }
        public string DialogWindowTitle { get; set; }
        public global::System.Windows.DataTemplate DialogWindowContentTemplate { get; set; }
        public global::System.Windows.Style DialogWindowStyle { get; set; }
    }
}
