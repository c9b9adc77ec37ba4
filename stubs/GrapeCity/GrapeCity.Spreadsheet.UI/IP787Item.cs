// Stand-in for GrapeCity.Spreadsheet.UI.IP787Item (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public interface IP787Item
    {
        int Item1 { get; }
        string Item2 { get; }
        bool Item3 { get; }
    }
}
