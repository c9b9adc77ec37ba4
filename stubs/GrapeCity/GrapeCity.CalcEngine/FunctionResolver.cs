// Stand-in for GrapeCity.CalcEngine.FunctionResolver (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class FunctionResolver
    {
        public void AddFunction(global::GrapeCity.CalcEngine.Function function) { }
        public void RemoveFunction(string name) { }
        public void ClearFunctions() { }
        public global::GrapeCity.CalcEngine.Function GetFunction(string name) => default!;
        public global::System.Collections.Generic.IEnumerator<global::GrapeCity.CalcEngine.Function> GetFunctionEnumerator() => default!;
    }
}
