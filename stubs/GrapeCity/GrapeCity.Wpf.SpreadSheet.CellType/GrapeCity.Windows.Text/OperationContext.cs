// Stand-in for GrapeCity.Windows.Text.OperationContext (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Text
{
    public class OperationContext
    {
        public bool Canceled { get; set; }
        public string OriginalText { get; set; }
        public global::GrapeCity.Windows.Text.OperationContext Clone() => default!;
        public bool CanCanceled { get; set; }
        public global::GrapeCity.Windows.Text.OperationResult OperationResult { get; set; }
        public bool NotifyTextChanging { get; set; }
        internal global::GrapeCity.Windows.Text.CharPosition OriginalSelectionStart { get; set; }
        internal global::GrapeCity.Windows.Text.CharPosition OriginalSelectionEnd { get; set; }
        internal OperationContext(string text, global::GrapeCity.Windows.Text.CharPosition selectionStart, global::GrapeCity.Windows.Text.CharPosition selectionEnd, bool undoable, bool validityValidate, bool changingEventValidate) { }
        public OperationContext() { }
    }
}
