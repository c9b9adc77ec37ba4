// Stand-in for GrapeCity.Spreadsheet.Tables (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Tables
    {
        public int Count { get; set; }
        public global::GrapeCity.Spreadsheet.Table Find(int row, int column) => default!;
        public global::GrapeCity.Spreadsheet.ITable this[string tableName] { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.ITable this[int tableName] { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.Table[] Query(int row, int column, int row2, int column2, bool arg4 = false) => global::System.Array.Empty<global::GrapeCity.Spreadsheet.Table>();
        public global::GrapeCity.Spreadsheet.ITable[] Query(global::GrapeCity.Spreadsheet.Reference reference, bool arg1) => global::System.Array.Empty<global::GrapeCity.Spreadsheet.ITable>();
    }
}
