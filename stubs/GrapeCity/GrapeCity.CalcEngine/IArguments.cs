// Stand-in for GrapeCity.CalcEngine.IArguments (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{

    public interface IArguments
    {
        int Count { get; }
        global::GrapeCity.CalcEngine.IEvaluationContext EvaluationContext { get; }
        global::GrapeCity.CalcEngine.IValue this[int index] { get; }
    }
}
