// Stand-in for GrapeCity.Spreadsheet.IColumnHeader (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IColumnHeader
    {
        int RowCount { get; set; }
        global::GrapeCity.Spreadsheet.IRange Cells { get; }
        bool Visible { get; set; }
    }
}
