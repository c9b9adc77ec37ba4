// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditorEventRouter (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class EditorEventRouter
    {
        public static void AddHandler(global::System.Windows.DependencyObject d, global::System.Windows.RoutedEvent routedEvent, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ResultStringEventHandler handler) { }
        public static void RemoveHandler(global::System.Windows.DependencyObject d, global::System.Windows.RoutedEvent routedEvent, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ResultStringEventHandler handler) { }
        public static void RaiseEvent(global::System.Windows.DependencyObject editor, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ResultStringEventArgs rsea) { }
        public static void m_bty(global::System.Windows.Controls.Primitives.ButtonBase arg0, global::System.Windows.RoutedEventArgs arg1) { }
    }
}
