// Stand-in for GrapeCity.Spreadsheet.IPivotTables (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IPivotTables
    {
        global::GrapeCity.Spreadsheet.IP1143Item this[int arg0] { get; set; }
    }
}
