// Stand-in for GrapeCity.Spreadsheet.IP461Item (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IP461Item : global::GrapeCity.Spreadsheet.IRange
    {
        double Width { get; }
        double ColumnWidth { get; set; }
    }
}
