// Stand-in for GrapeCity.CalcEngine.Function (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class Function
    {
        protected Function(string name, int minArgs, int maxArgs, global::GrapeCity.CalcEngine.FunctionAttributes attributes) { Name = name; MinArgs = minArgs; MaxArgs = maxArgs; Attributes = attributes; }
        public string Name { get; }
        public int MinArgs { get; }
        public int MaxArgs { get; }
        public global::GrapeCity.CalcEngine.FunctionAttributes Attributes { get; }
        public global::GrapeCity.CalcEngine.FunctionCategory Category { get; set; }
        protected virtual void Evaluate(global::GrapeCity.CalcEngine.IArguments arguments, global::GrapeCity.CalcEngine.IValue result) { }
    }
}
