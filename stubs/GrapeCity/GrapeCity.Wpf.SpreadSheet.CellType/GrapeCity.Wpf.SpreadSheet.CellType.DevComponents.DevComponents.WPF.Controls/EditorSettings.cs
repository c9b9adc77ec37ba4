// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.EditorSettings (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class EditorSettings
    {
        public global::System.Type PropertyType { get; set; }
        public object StringFormat { get; set; }
        public global::System.Windows.Data.IValueConverter ToStringValueConverter { get; set; }
        public string Mask { get; set; }
        public global::System.Windows.Style GetEditorStyle(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.DataForm arg0) => default!;
    }
}
