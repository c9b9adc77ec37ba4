// Stand-in for GrapeCity.Spreadsheet.UI.I443Item (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public interface I443Item
    {
        int Length { get; }
        global::GrapeCity.Spreadsheet.UI.IP787Item this[int i] { get; set; }
    }
}
