// Stand-in for GrapeCity.CalcEngine.CalcError (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class CalcError
    {
        public static global::GrapeCity.CalcEngine.CalcError Value { get; set; }
        public static global::GrapeCity.CalcEngine.CalcError DivisionByZero { get; set; }
        public static global::GrapeCity.CalcEngine.CalcError InvalidValue { get; set; }
        public static global::GrapeCity.CalcEngine.CalcError NotAvailable { get; set; }
        public static global::GrapeCity.CalcEngine.CalcError MissingRangeReference { get; set; }
        public static global::GrapeCity.CalcEngine.CalcError Name { get; set; }
        public static global::GrapeCity.CalcEngine.IError None { get; set; }
    }
}
