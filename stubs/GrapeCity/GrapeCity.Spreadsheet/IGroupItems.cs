// Stand-in for GrapeCity.Spreadsheet.IGroupItems (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IGroupItems
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.IP96Item this[int i] { get; set; }
    }
}
