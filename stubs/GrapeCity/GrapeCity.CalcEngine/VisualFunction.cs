// Stand-in for GrapeCity.CalcEngine.VisualFunction (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{

    public abstract class VisualFunction : global::GrapeCity.CalcEngine.Function
    {
        protected VisualFunction(string name, int minArgs, int maxArgs, global::GrapeCity.CalcEngine.FunctionAttributes attributes, global::GrapeCity.CalcEngine.IFunctionVisualizer visualizer)
            : base(name, minArgs, maxArgs, attributes)
        {
            Visualizer = visualizer;
        }

        public global::GrapeCity.CalcEngine.IFunctionVisualizer Visualizer { get; }

        protected virtual bool IsArrayParameter(int argIndex) => false;

        protected new virtual bool Evaluate(global::GrapeCity.CalcEngine.IArguments arguments, global::GrapeCity.CalcEngine.IValue result) => true;

        protected virtual void EvaluateCellValue(global::GrapeCity.CalcEngine.IArguments arguments, global::GrapeCity.CalcEngine.IValue result) { }
    }
}
