// Stand-in for GrapeCity.CalcEngine.IEvaluationContext (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IEvaluationContext
    {
        int ContextRow { get; }
        int ContextColumn { get; }
        int ArrayRowOffset { get; }
        int ArrayColumnOffset { get; }
        global::GrapeCity.CalcEngine.IReferenceSource ReferenceSource { get; }
        void EnterContext(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column);
        void Evaluate(global::GrapeCity.CalcEngine.Expression expression, global::GrapeCity.CalcEngine.IValue value);
        global::GrapeCity.CalcEngine.IError Error { get; }
        void ExitContext();
        bool ExcelDateTimeCompatible { get; }
    }
}
