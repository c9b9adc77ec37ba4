// Stand-in for GrapeCity.Spreadsheet.PivotTables.IDataBodyRange (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface IDataBodyRange
    {
        object Row { get; }
        object Column { get; }
        object Row2 { get; }
        object Column2 { get; }
    }
}
