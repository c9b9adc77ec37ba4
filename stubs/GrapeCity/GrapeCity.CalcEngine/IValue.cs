// Stand-in for GrapeCity.CalcEngine.IValue (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IValue
    {
        global::GrapeCity.CalcEngine.IPrimitiveValue GetPrimitiveValue(global::GrapeCity.CalcEngine.IEvaluationContext context);
        int GetRowCount(global::GrapeCity.CalcEngine.IEvaluationContext context);
        int GetColumnCount(global::GrapeCity.CalcEngine.IEvaluationContext context);
        object GetValue(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
        void SetValue(global::GrapeCity.CalcEngine.IValuesArray values);
        void SetValue(global::GrapeCity.CalcEngine.CalcError error);
        global::GrapeCity.CalcEngine.Expression GetDelegate();
        object GetValue();
        global::GrapeCity.CalcEngine.IValuesArray GetValuesArray();
        object GetError(global::GrapeCity.CalcEngine.IEvaluationContext ctx);
        global::GrapeCity.CalcEngine.IReferenceSource GetReferenceSource(global::GrapeCity.CalcEngine.IEvaluationContext ctx, int i = default);
        global::GrapeCity.Spreadsheet.Reference GetReference(global::GrapeCity.CalcEngine.IEvaluationContext ctx, int arg1 = default);
        global::GrapeCity.CalcEngine.ValueType ValueType { get; }
        object GetObject(object arg0, bool arg1);
        string GetText(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
        int ReferenceCount { get; }
        void CopyReferenceTo(global::GrapeCity.CalcEngine.IEvaluationContext evaluationContext, global::GrapeCity.CalcEngine.RangeReference[] references, int arg2);
        void SetReference(global::GrapeCity.CalcEngine.IEvaluationContext evaluationContext, global::GrapeCity.CalcEngine.RangeReference arg1, global::GrapeCity.CalcEngine.IReferenceSource referenceSource);
        global::GrapeCity.CalcEngine.IValuesArray CreateValuesArray(int rowCount, int colCount);
        void SetValue(global::GrapeCity.CalcEngine.IError error);
        object Text { get; }
    }
}
