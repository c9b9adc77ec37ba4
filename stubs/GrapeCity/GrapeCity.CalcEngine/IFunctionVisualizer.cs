// Stand-in for GrapeCity.CalcEngine.IFunctionVisualizer (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IFunctionVisualizer
    {
        bool IsVisual { get; }
        bool IsShowCell(object value);
    }
}
