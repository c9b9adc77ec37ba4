// Stand-in for the element that draws one input field of a fields editor (Field.FieldRenderScope): it shows the field's caret and selection.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class FieldRenderScope : global::System.Windows.FrameworkElement
    {
        public bool IsSelectionHidden { get; set; }
        public global::System.Windows.UIElement CaretVisual { get; private set; }
        public global::System.Windows.Point CaretOffset { get; private set; }
        public global::System.Windows.Size CaretSize { get; private set; }

        public void SetCaretVisual(global::System.Windows.UIElement caretVisual) => CaretVisual = caretVisual;
        public void SetCaretVisualOffset(global::System.Windows.Point offset, global::System.Windows.Size size) { CaretOffset = offset; CaretSize = size; }
        public void ClearCaretVisual() => CaretVisual = null;
        public void SetCaretVisualOffset(global::System.Windows.Point offset) => CaretOffset = offset;
    }
}
