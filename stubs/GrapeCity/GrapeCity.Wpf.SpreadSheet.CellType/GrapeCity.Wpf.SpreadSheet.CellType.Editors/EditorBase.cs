// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditorBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class EditorBase
    {
        internal EditorBase(global::NumberFieldsEditor editor) { }
        public object Editor { get; set; }
        public virtual string DisplayText { get; set; }
        protected virtual void ApplyFormatPattern(string pattern) { }
        public virtual bool IsZeroValue() => default!;
        public virtual bool TryCommitZero(string text) => default!;
    }
}
