// Stand-in for GrapeCity.CalcEngine.FunctionCategory (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{

    public enum FunctionCategory
    {
        Custom,
    }
}
