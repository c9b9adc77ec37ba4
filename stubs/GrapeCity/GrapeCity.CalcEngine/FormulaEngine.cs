// Stand-in for GrapeCity.CalcEngine.FormulaEngine (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class FormulaEngine
    {
        public global::GrapeCity.CalcEngine.Function GetFunction(string name) => default!;
        public static void UnparseA1Reference(global::GrapeCity.CalcEngine.RangeReference refEx, global::System.Text.StringBuilder stringBuilder = default, global::GrapeCity.CalcEngine.IReferenceSource worksheet = default, global::GrapeCity.CalcEngine.IReferenceSource arg3 = default) { }
        public static void UnparseR1C1Reference(global::GrapeCity.CalcEngine.RangeReference refEx, global::System.Text.StringBuilder stringBuilder = default, global::GrapeCity.CalcEngine.IReferenceSource worksheet = default, global::GrapeCity.CalcEngine.IReferenceSource arg3 = default) { }
        public void EnterContext(global::GrapeCity.CalcEngine.IReferenceSource arg0, int baseRow, int baseCol, bool arg3 = default) { }
        public string Unparse(global::GrapeCity.CalcEngine.Expression tableReference) => default!;
        public void ExitContext() { }
        public static void UnparseReferenceSource(global::GrapeCity.CalcEngine.IReferenceSource startSource, global::System.Text.StringBuilder sb) { }
        /// <summary>
        /// In this stub, Parse always gives false and a null expression, whatever the text. The
        /// Unparse methods return null or write nothing, whereas the engine's own methods parse
        /// formula text and write it back.
        /// </summary>
        public bool Parse(string text, out global::GrapeCity.CalcEngine.Expression expression, bool arg2) { expression = default!; return default!; }
        public void AddResolver(global::GrapeCity.CalcEngine.FunctionResolver functionResolver) { }
        public void RemoveResolver(global::GrapeCity.CalcEngine.FunctionResolver functionResolver) { }
        public bool IsA1Reference { get; set; }
        public global::GrapeCity.CalcEngine.SyntaxHighlight Highlight(string value, bool arg1) => default!;
        public static void UnparseR1C1Reference(global::GrapeCity.CalcEngine.CellReference refEx, global::System.Text.StringBuilder stringBuilder = default, global::GrapeCity.CalcEngine.IReferenceSource worksheet = default, global::GrapeCity.CalcEngine.IReferenceSource arg3 = default) { }
        public static void UnparseA1Reference(global::GrapeCity.CalcEngine.CellReference refEx, global::System.Text.StringBuilder stringBuilder = default, global::GrapeCity.CalcEngine.IReferenceSource worksheet = default, global::GrapeCity.CalcEngine.IReferenceSource arg3 = default) { }
        public static string UnparseA1Reference(global::GrapeCity.CalcEngine.RangeReference reference) => default!;
        public static string UnparseR1C1Reference(global::GrapeCity.CalcEngine.RangeReference reference) => default!;
        public static string Unparse(global::GrapeCity.CalcEngine.IValuesArray values) => default!;
    }
}
