// Stand-in for GrapeCity.Spreadsheet.IValue (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IValue
    {
        object GetValue();
        global::GrapeCity.Spreadsheet.IValuesArray GetValuesArray();
        object GetError(global::GrapeCity.Spreadsheet.IEvaluationContext ctx);
        global::GrapeCity.CalcEngine.IReferenceSource GetReferenceSource(global::GrapeCity.Spreadsheet.IEvaluationContext ctx, int i = default);
        global::GrapeCity.Spreadsheet.Reference GetReference(global::GrapeCity.Spreadsheet.IEvaluationContext ctx, int arg1 = default);
        global::GrapeCity.CalcEngine.ValueType ValueType { get; }
        object GetObject(object arg0, bool arg1);
        global::GrapeCity.Spreadsheet.IValue Value { get; }
        bool GreaterThanOrEquals { get; set; }
        string GetText(object arg0, bool arg1);
        bool HasValue { get; }
        global::System.TimeSpan TimeOfDay { get; }
        int ReferenceCount { get; }
        void CopyReferenceTo(global::GrapeCity.Spreadsheet.IEvaluationContext evaluationContext, global::GrapeCity.CalcEngine.RangeReference[] references, int arg2);
        void SetReference(global::GrapeCity.Spreadsheet.IEvaluationContext evaluationContext, global::GrapeCity.CalcEngine.RangeReference arg1, global::GrapeCity.CalcEngine.IReferenceSource referenceSource);
        global::GrapeCity.CalcEngine.IError CreateValuesArray(int arg0, int length);
        void SetValue(global::GrapeCity.CalcEngine.IError error);
        object Text { get; }
    }
}
