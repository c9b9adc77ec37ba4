// Stand-in for GrapeCity.Spreadsheet.SubWorksheet (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class SubWorksheet : global::GrapeCity.Spreadsheet.Worksheet, global::GrapeCity.Spreadsheet.IColumnHeader, global::GrapeCity.Spreadsheet.IRowHeader
    {
        public global::GrapeCity.Spreadsheet.Workbook Workbook { get; set; }
        public global::GrapeCity.Spreadsheet.Worksheet Owner { get; set; }
        public int ColumnCount { get; set; }
        public global::GrapeCity.Spreadsheet.LayoutManager LayoutManager { get; set; }
        public bool Visible { get; set; }
        public int RowCount { get; set; }
        public global::GrapeCity.Spreadsheet.WorksheetSubType SubType { get; set; }
        public global::GrapeCity.Spreadsheet.Cells Cells { get; set; }
        global::GrapeCity.Spreadsheet.IRange global::GrapeCity.Spreadsheet.IColumnHeader.Cells { get => default!; }
    }
}
