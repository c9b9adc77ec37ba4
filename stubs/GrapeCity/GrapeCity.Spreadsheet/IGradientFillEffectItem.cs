// Stand-in for GrapeCity.Spreadsheet.IGradientFillEffectItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IGradientFillEffectItem
    {
        global::GrapeCity.Spreadsheet.Color Color { get; }
        double Position { get; }
    }
}
