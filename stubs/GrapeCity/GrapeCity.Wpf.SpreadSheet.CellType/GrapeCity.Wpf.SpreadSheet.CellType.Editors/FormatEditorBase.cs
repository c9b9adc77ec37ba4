// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.FormatEditorBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal class FormatEditorBase
    {
        public FormatEditorBase(global::NumberFieldsEditor editor) { }
        public object Editor { get; set; }
        public virtual string DisplayText { get; set; }
        public virtual bool IsZeroValue() => default!;
        protected virtual global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFormatBase CreateFormat(string pattern) => default!;
    }
}
