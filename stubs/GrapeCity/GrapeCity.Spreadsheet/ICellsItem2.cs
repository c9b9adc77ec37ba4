// Stand-in for GrapeCity.Spreadsheet.ICellsItem2 (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ICellsItem2 : global::GrapeCity.Spreadsheet.IRange
    {
        global::GrapeCity.Spreadsheet.VerticalAlignment VerticalAlignment { get; set; }
        global::GrapeCity.Spreadsheet.HorizontalAlignment HorizontalAlignment { get; set; }
        string Value { get; set; }
        void Activate();
        double ColumnWidth { get; set; }
        double RowHeight { get; set; }
    }
}
