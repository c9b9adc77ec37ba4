// Stand-in for GrapeCity.Spreadsheet.PivotTables.IIPivotItemsItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface IIPivotItemsItem
    {
        string Caption { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IField Field { get; }
    }
}
