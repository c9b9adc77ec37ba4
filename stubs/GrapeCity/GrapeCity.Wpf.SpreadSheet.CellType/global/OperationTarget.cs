// Stand-in for OperationTarget (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class OperationTarget
{
    internal global::GrapeCity.Windows.Text.CharPosition SelectionStart { get; set; }
    public global::ISegments Segments { get; set; }
    public string Text { get; set; }
    internal void m_hae(global::GrapeCity.Windows.Text.CharPosition s_cp, global::GrapeCity.Windows.Text.CharPosition s_cp2, bool arg2 = default) { }
    internal global::GrapeCity.Windows.Text.CharPosition SelectionEnd { get; set; }
    public bool IsPlainTextMode { get; set; }
    public int Length { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NotifyCollection<global::GrapeCity.Windows.Text.ISegment> SegmentList { get; set; }
    public string GetSelectedText(bool arg0) => default!;
    internal void SetSelection(global::GrapeCity.Windows.Text.CharPosition position, global::GrapeCity.Windows.Text.CharPosition position2, bool arg2 = default) { }
    public global::GrapeCity.Windows.Text.SegmentStatus Status { get; set; }
    public bool IsCaretCollapsed { get; set; }
    public void Clear() { }
    public char PromptChar { get; set; }
    public global::GrapeCity.Windows.Text.OperationResult SetText(ref string text) => default!;
    public void Insert(ref string text) { }
    public bool HasAlternate { get; set; }
    public bool Disposed { get; set; }
    public global::IItems Items { get; set; }
    public string GetClipText(bool arg0) => default!;
    public bool HasSegments { get; set; }
    public bool AutoConvert { get; set; }
    public OperationTarget() { }
    internal void SelectCore(global::GrapeCity.Windows.Text.CharPosition start, global::GrapeCity.Windows.Text.CharPosition end, bool arg2 = default) { }
    internal void SelectRange(global::GrapeCity.Windows.Text.CharPosition lastPosition, global::GrapeCity.Windows.Text.CharPosition lastPosition2) { }
        public global::GrapeCity.Windows.Text.OperationResult Remove() => default;
}
