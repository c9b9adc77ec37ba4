// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownWindow (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Open state, placement and size are plain auto-properties with no popup or layout behind
    /// them. Its static tests all return false and its rectangle methods give an empty Rect, while
    /// SubmitCommand and SubmittedEvent are real WPF registrations.
    /// </summary>
    public class DropDownWindow : global::System.Windows.DependencyObject
    {
        public bool IsOpen { get; set; }
        public global::System.Windows.DependencyObject TemplatedParent { get; set; }
        internal event global::System.EventHandler<global::DependencyValueChangedEventArgs> e_d;
        public global::System.Windows.Rect m_dkj() => default!;
        public global::System.Windows.Rect m_dkm(double deltaHorizontal, double deltaVertical) => default!;
        public void m_dle(global::System.Windows.Rect rect0, global::System.Windows.Rect intersection, ref double deltaHorizontal, ref double deltaVertical) { }
        public global::System.Windows.UIElement p_dli { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MaxWidth { get; set; }
        public double MinWidth { get; set; }
        public double MaxHeight { get; set; }
        public double MinHeight { get; set; }
        public static bool IsPopupElement(global::System.Windows.FrameworkElement uiScope, global::System.Windows.UIElement newElement) => default!;
        public static readonly global::System.Windows.Input.RoutedUICommand SubmitCommand = new global::System.Windows.Input.RoutedUICommand("SubmitCommand", "SubmitCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownWindow));
        public static bool IsDescendentOfDropDownWindow(global::System.Windows.FrameworkElement uiScope, global::System.Windows.DependencyObject arg1) => default!;
        public static bool IsChildWithinPopup(global::System.Windows.FrameworkElement uiScope, global::System.Windows.DependencyObject focusedObj) => default!;
        public global::System.Windows.UIElement Child { get; set; }
        public global::System.Windows.Rect PlacementRectangle { get; set; }
        public static readonly global::System.Windows.RoutedEvent SubmittedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("Submitted", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownWindow));
        public static bool m_dkh(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase uiScope, global::System.Windows.UIElement val) => default!;
    }
}
