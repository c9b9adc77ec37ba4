// Stand-in for GrapeCity.Windows.Text.ISegment (interface): one segment of a segmented text (a date part, a number part, a literal), as the segmented text uses it.
#nullable disable
namespace GrapeCity.Windows.Text
{
    public interface ISegment
    {
        int MinimumLength { get; }
        int MaximumLength { get; }
        int CurrentLength { get; }
        int Length { get; }
        char PromptChar { get; set; }
        bool AutoConvert { get; set; }
        bool ShowPromptChar { get; set; }
        bool InheritPromptChar { get; set; }
        string Text { get; }
        string SelectedText { get; }
        string GetText();
        int SelectionStart { get; }
        int SelectionEnd { get; }
        bool IsOver { get; }
        global::GrapeCity.Windows.Text.SegmentStatus Status { get; }
        global::GrapeCity.Windows.Text.OperationResult SetText(ref string text);
        global::GrapeCity.Windows.Text.OperationResult TypeText(ref string text);
        global::GrapeCity.Windows.Text.OperationResult Insert(ref string text);
        global::GrapeCity.Windows.Text.OperationResult Remove();
        void Clear();
        void SetSelection(int start, int end);
        object CreateState();
        void RestoreState(object state);
        void Select(int start, int end) => SetSelection(start, end);
        string m_gzy() => default!;
    }
}
