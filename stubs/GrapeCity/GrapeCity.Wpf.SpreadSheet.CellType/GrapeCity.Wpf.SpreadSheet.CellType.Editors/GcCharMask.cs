// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcCharMask (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class GcCharMask : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase
    {
        public static readonly global::System.Windows.Input.RoutedUICommand ClearCommand = new global::System.Windows.Input.RoutedUICommand("ClearCommand", "ClearCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcCharMask));
        public static readonly global::System.Windows.Input.RoutedUICommand ApplyRecommendedValueCommand = new global::System.Windows.Input.RoutedUICommand("ApplyRecommendedValueCommand", "ApplyRecommendedValueCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcCharMask));
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CMPresenter Presenter { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ClipContent ClipContent { get; set; }
        public void SetTextFromEditor(string text) { }
        public void SetValueFromEditor(string value) { }
        public string p_gcf { get; set; }
        public bool HighlightText { get; set; }
        public void m_gcy() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_gdb p_gdb { get; set; }
        public string Value { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CrLfMode AcceptsCrLf { get; set; }
        public void SuspendLayout() { }
        public void ResumeLayout() { }
        internal global::GrapeCity.Windows.Views.TextEditorBase EditBoxContraller { get; set; }
        public bool DesignMode { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharBoxCollection CharBoxes { get; set; }
        public double CharBoxSpacing { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharMaskInputDirection InputDirection { get; set; }
        public global::System.Windows.Media.Brush DisabledForeground { get; set; }
        public global::System.Windows.UIElement Content { get; set; }
        internal void AddRenderElement(global::CharBoxBase element) { }
        internal void RemoveRenderElement(global::CharBoxBase element) { }
    }
}
