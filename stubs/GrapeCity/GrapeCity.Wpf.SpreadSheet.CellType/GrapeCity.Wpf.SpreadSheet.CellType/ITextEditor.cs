// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.ITextEditor (interface): the text side of a cell editor, as the editors implement it.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    /// <summary>
    /// Declares the text side of a cell editor: text and layout properties, caret and selection
    /// state, and lookups between points, character indexes and lines.
    /// </summary>
    public interface ITextEditor
    {
        global::GrapeCity.Wpf.SpreadSheet.CellType.ProcessNavigationKeys ProcessNavigationKeys { get; set; }
        global::System.Windows.Input.MouseEventArgs MouseEventArgs { get; set; }
        global::System.Windows.Input.TouchEventArgs TouchEventArgs { get; set; }
        global::System.Windows.TextWrapping TextWrappingForMeasure { get; }
        string Text { get; }
        global::System.Windows.TextAlignment TextAlignment { get; }
        global::System.Windows.FlowDirection FlowDirection { get; }
        global::System.Windows.DependencyProperty CaretBrushDependenceProperty { get; }
        bool CanGetCharacterIndexFromPoint { get; }
        int GetCharacterIndexFromPoint(global::System.Windows.Point point, bool snapToText);
        global::System.Windows.Rect GetRectFromCharacterIndex(int charIndex, bool trailingEdge);
        bool CanGetLineIndexFromCharacterIndex { get; }
        int GetLineIndexFromCharacterIndex(int charIndex);
        int LineCount { get; }
        int CaretIndex { get; }
        int SelectionStart { get; }
        int SelectionLength { get; }
        void Select(int start, int length);
        void SelectAll();
    }
}
