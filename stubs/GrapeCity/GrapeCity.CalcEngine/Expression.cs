// Stand-in for GrapeCity.CalcEngine.Expression (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class Expression
    {
        public global::GrapeCity.CalcEngine.Expression this[int index] => default!;
        public global::GrapeCity.CalcEngine.IValue Value { get; set; }
    }
}
