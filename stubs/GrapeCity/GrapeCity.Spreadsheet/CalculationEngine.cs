// Stand-in for GrapeCity.Spreadsheet.CalculationEngine (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CalculationEngine
    {
        public global::GrapeCity.CalcEngine.IValue Evaluate(string formula, global::GrapeCity.Spreadsheet.IWorksheet sheet, global::GrapeCity.Spreadsheet.CellReference cell) => default!;
        public global::GrapeCity.Spreadsheet.CalcFeatures CalcFeatures { get; set; }
        public object CalculationOnDemandMode { get; set; }
        public bool SuspendCalculation { get; set; }
        public global::GrapeCity.CalcEngine.IEvaluationContext EvaluationContext { get; set; }
        public global::GrapeCity.Spreadsheet.ReferenceStyle ReferenceStyle { get; set; }
        public bool TriggerVolatileCells() => default!;
        public void Calculate() { }
        public global::GrapeCity.CalcEngine.IValue Evaluate(string replace, global::GrapeCity.Spreadsheet.Worksheet activeSheet, global::GrapeCity.Spreadsheet.CellReference arg2) => default!;
        public void FinalizePendingQueue_ReCheck(bool arg0, bool arg1) { }
        public bool IsVolatileCellsAvailable_ReCheck() => default!;
        public global::GrapeCity.Spreadsheet.Calculation Calculation { get; set; }
    }
}
