// Stand-in for GrapeCity.Spreadsheet.Data.DataManager (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Data
{
    public class DataManager
    {
        public string GetDataColumnCaption(int modelColumn) => default!;
        public bool IsColumnBound(int i) => default!;
        public bool IsRowBound(int row) => default!;
        public object GetValue(int row, int column) => default!;
        public bool DataAllowAddNew { get; set; }
        public global::GrapeCity.Spreadsheet.NewRowPosition NewRowPosition { get; set; }
        public string GetDataColumnName(int colIndex) => default!;
        public bool AutoGenerateColumns { get; set; }
        public object DataSource { get; set; }
        public void SetModelDataColumn(int index, string name) { }
        public global::GrapeCity.Spreadsheet.Data.IAddUnboundRows AddUnboundRows(int newRow, int arg1, bool arg2) => default!;
        public void AddRowToDataSource(int newRow, bool arg1) { }
        public object GetDataColumnType(int column) => default!;
        public bool IsValidValue(int row, int column, object value, out string invalidMessage) { invalidMessage = default!; return default!; }
    }
}
