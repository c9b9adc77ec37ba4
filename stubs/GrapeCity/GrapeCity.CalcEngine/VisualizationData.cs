// Stand-in for GrapeCity.CalcEngine.VisualizationData (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class VisualizationData
    {
        public VisualizationData(string name, int parameterCount) { }
        public global::System.Collections.Generic.IReadOnlyList<global::GrapeCity.CalcEngine.IPrimitiveValue> Parameters { get; }
        public global::GrapeCity.CalcEngine.IValue Value { get; set; }
    }
}
