// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFormatBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal class NumberFormatBase
    {
        public NumberFormatBase(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFormatBase.SectionKind kind, string content) { Kind = kind; Content = content; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFormatBase.SectionKind Kind { get; }
        public string Content { get; }
        public static void m_ae(string watermarkNull) { }
        public virtual string FormatDisplay(global::GrapeCity.Windows.Views.FieldsEditor editor, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState signState, object fields, bool editing) => default!;

        public enum SectionKind
        {
            Fill,
            Literal,
        }

        internal static class PatternParser
        {
            public static global::PatternMatcher Matcher { get; set; }
            public static object FillMatchKind { get; set; }
        }
    }
}
