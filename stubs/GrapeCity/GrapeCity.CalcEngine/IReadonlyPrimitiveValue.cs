// Stand-in for GrapeCity.CalcEngine.IReadonlyPrimitiveValue (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IReadonlyPrimitiveValue
    {
        global::System.TimeSpan GetTime(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
        object GetObject(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
        global::GrapeCity.CalcEngine.PrimitiveValueType ValueType { get; }
        bool GetLogical(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
        double GetNumber(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
        string GetText(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
        global::GrapeCity.CalcEngine.CalcError GetError(global::GrapeCity.CalcEngine.IEvaluationContext context);
        global::System.DateTime GetDate(global::GrapeCity.CalcEngine.IEvaluationContext context, bool semanticEquals);
    }
}
