// Stand-in for GrapeCity.CalcEngine.CellReference (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class CellReference
    {
        public CellReference(object row, object column, global::GrapeCity.CalcEngine.CellRelation cellRelation = default) { }
        public global::GrapeCity.CalcEngine.CellReference ToRelative(int arg0, int arg1) => default!;
        public void UnparseA1Reference(global::System.Text.StringBuilder builder, global::GrapeCity.CalcEngine.IReferenceSource relatedSheet, object arg2) { }
        public void UnparseR1C1Reference(global::System.Text.StringBuilder builder, global::GrapeCity.CalcEngine.IReferenceSource relatedSheet, object arg2) { }
    }
}
