// Stand-in for GrapeCity.CalcEngine.StructuredItemSpecifiers (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public enum StructuredItemSpecifiers
    {
        None,
        Headers,
        All,
        Data,
        Totals,
        ThisRow,
    }
}
