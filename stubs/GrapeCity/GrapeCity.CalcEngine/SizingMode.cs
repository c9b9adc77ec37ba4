// Stand-in for GrapeCity.CalcEngine.SizingMode (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public enum SizingMode
    {
        Custom,
        Clip,
        Stretch,
        DontMoveOrSize,
    }
}
