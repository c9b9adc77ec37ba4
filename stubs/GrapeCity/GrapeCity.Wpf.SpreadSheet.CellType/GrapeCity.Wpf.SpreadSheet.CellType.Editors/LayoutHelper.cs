// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.LayoutHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class LayoutHelper
    {
        public static bool IsAutoHeight(global::System.Windows.UIElement ownerListBox) => default!;
        public static bool IsAutoWidth(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcListBox ownerListBox) => default!;
        public static void ApplyStyle(global::System.Windows.Controls.ContentControl arg0, global::System.Windows.Style style) { }
        public static global::System.Windows.Point? m_bbc(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListHeader arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListHeadersPresenter listHeadersPresenter, global::System.Windows.Point position) => default!;
        public static bool IsAutoHeight(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItem ownerListBox) => default!;
    }
}
