// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.LayoutHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class LayoutHelper
    {
        public static bool m_brw(global::System.Windows.UIElement ownerListBox) => default!;
        public static bool m_brv(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcListBox ownerListBox) => default!;
        public static void m_bru(global::System.Windows.Controls.ContentControl arg0, global::System.Windows.Style style) { }
        public static global::System.Windows.Point? m_bbc(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListHeader arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListHeadersPresenter listHeadersPresenter, global::System.Windows.Point position) => default!;
        public static bool m_brw(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItem ownerListBox) => default!;
    }
}
