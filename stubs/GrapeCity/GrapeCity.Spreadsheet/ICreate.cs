// Stand-in for GrapeCity.Spreadsheet.ICreate (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ICreate
    {
        object CreatePivotTable(global::GrapeCity.Spreadsheet.ICellsItem2 arg0, object arg1);
    }
}
