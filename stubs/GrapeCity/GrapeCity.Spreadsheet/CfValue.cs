// Stand-in for GrapeCity.Spreadsheet.CfValue (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CfValue
    {
        public global::GrapeCity.Spreadsheet.CfValueType ValueType { get; set; }
        public global::GrapeCity.CalcEngine.IPrimitiveValue Value { get; set; }
        public static global::GrapeCity.Spreadsheet.CfValue FromPercentile(double result) => default!;
        public static global::GrapeCity.Spreadsheet.CfValue FromPercent(double result) => default!;
        public static global::GrapeCity.Spreadsheet.CfValue Undefined { get; set; }
        public string GetFormula(global::GrapeCity.CalcEngine.FormulaEngine formulaEngine) => default!;
        public static global::GrapeCity.Spreadsheet.CfValue FromPrimitiveValue(double result, global::GrapeCity.Spreadsheet.CfValueType number) => default!;
        public static global::GrapeCity.Spreadsheet.CfValue FromFormula(string text, global::GrapeCity.Spreadsheet.CfValueType formula, global::GrapeCity.CalcEngine.FormulaEngine engine) => default!;
        public bool GreaterThanOrEquals { get; set; }
    }
}
