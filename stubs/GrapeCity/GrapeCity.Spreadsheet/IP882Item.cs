// Stand-in for GrapeCity.Spreadsheet.IP882Item (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IP882Item
    {
        global::GrapeCity.Spreadsheet.Charts.IChart Chart { get; }
        bool PrintObject { get; set; }
    }
}
