// Stand-in for GrapeCity.Spreadsheet.CalculationEngine (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CalculationEngine
    {
        public global::GrapeCity.Spreadsheet.CalcFeatures CalcFeatures { get; set; }
        public object CalculationOnDemandMode { get; set; }
        public bool SuspendCalculation { get; set; }
        public global::GrapeCity.Spreadsheet.IEvaluationContext EvaluationContext { get; set; }
        public global::GrapeCity.Spreadsheet.ReferenceStyle ReferenceStyle { get; set; }
        public bool TriggerVolatileCells() => default!;
        public void Calculate() { }
        public global::GrapeCity.Spreadsheet.IValue Evaluate(string replace, global::GrapeCity.Spreadsheet.Worksheet activeSheet, global::GrapeCity.Spreadsheet.CellReference arg2) => default!;
        public void FinalizePendingQueue_ReCheck(bool arg0, bool arg1) { }
        public bool IsVolatileCellsAvailable_ReCheck() => default!;
    }
}
