// Stand-in for GrapeCity.CalcEngine.IReferenceSource (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IReferenceSource
    {
        string Name { get; }
        void GetValue(global::GrapeCity.CalcEngine.IEvaluationContext context, int row, int column, global::GrapeCity.CalcEngine.IPrimitiveValue value);
        void GetValue(global::GrapeCity.CalcEngine.IEvaluationContext context, int row, int column, int row2, int column2, global::GrapeCity.CalcEngine.IValuesArray values, bool semanticEquals);
        int Get3DReferenceIndex();
        int ColumnCount { get; }
    }
}
