// Stand-in for GrapeCity.Windows.Text.AbstractSegment (class): the base of the segments; it keeps the selection inside the segment and the prompt settings,
// and leaves the text handling to the segment kinds, which override it.
#nullable disable
namespace GrapeCity.Windows.Text
{
    public abstract class AbstractSegment : global::GrapeCity.Windows.Text.ISegment
    {
        public virtual int SelectionStart { get; set; }
        public virtual int SelectionEnd { get; set; }
        public virtual int DefaultSelection { get; set; }
        public virtual int Length => Text?.Length ?? 0;
        public virtual bool AutoConvert { get; set; }
        public char PromptChar { get; set; }
        public bool ShowPromptChar { get; set; }
        public bool InheritPromptChar { get; set; }
        public virtual int MinimumLength { get; set; }
        public virtual int MaximumLength { get; set; }
        public virtual int CurrentLength { get; set; }
        public virtual global::GrapeCity.Windows.Text.SegmentStatus Status { get; set; }
        public virtual string Text { get; set; }
        public virtual bool IsOver { get; set; }

        public virtual string SelectedText()
            => Text == null || SelectionEnd <= SelectionStart ? string.Empty : Text.Substring(global::System.Math.Min(SelectionStart, Text.Length), global::System.Math.Min(SelectionEnd, Text.Length) - global::System.Math.Min(SelectionStart, Text.Length));
        string global::GrapeCity.Windows.Text.ISegment.SelectedText => SelectedText();
        public virtual string GetText() => Text;

        public virtual global::GrapeCity.Windows.Text.OperationResult SetText(ref string input) => default;
        public virtual global::GrapeCity.Windows.Text.OperationResult Insert(ref string text) => default;
        /// <summary>Typing goes in at the insertion point.</summary>
        public virtual global::GrapeCity.Windows.Text.OperationResult TypeText(ref string text) => Insert(ref text);
        public virtual global::GrapeCity.Windows.Text.OperationResult InsertAtSelection(ref string text) => Insert(ref text);
        public virtual global::GrapeCity.Windows.Text.OperationResult PasteText(ref string input) => Insert(ref input);
        public virtual global::GrapeCity.Windows.Text.OperationResult Remove() => default;
        public virtual void Clear() { }

        protected internal void SelectCore(int start, int end)
        {
            SelectionStart = start;
            SelectionEnd = end;
        }
        internal void Select(int start, int end) => SelectCore(start, end);
        public void SetSelection(int start, int end) => SelectCore(start, end);
        internal void m_hae(int start, int end) { }

        public virtual object CreateState() => new SegmentState(this);
        public virtual void RestoreState(object state)
        {
            if (state is SegmentState s) SelectCore(s.SelectionStart, s.SelectionEnd);
        }

        /// <summary>The selection of a segment, the part of its state that every segment kind shares.</summary>
        public class SegmentState
        {
            public int SelectionStart;
            public int SelectionEnd;

            internal SegmentState(global::GrapeCity.Windows.Text.AbstractSegment segment)
            {
                SelectionStart = segment.SelectionStart;
                SelectionEnd = segment.SelectionEnd;
            }
        }

        public class _a : SegmentState
        {
            internal _a(global::GrapeCity.Windows.Text.AbstractSegment segment) : base(segment) { }
        }
    }
}
