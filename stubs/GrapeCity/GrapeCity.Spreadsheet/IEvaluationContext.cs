// Stand-in for GrapeCity.Spreadsheet.IEvaluationContext (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IEvaluationContext
    {
        void EnterContext(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column);
        void Evaluate(global::GrapeCity.CalcEngine.Expression expression, global::GrapeCity.Spreadsheet.IValue value);
        global::GrapeCity.CalcEngine.IError Error { get; }
        void ExitContext();
        bool ExcelDateTimeCompatible { get; }
    }
}
