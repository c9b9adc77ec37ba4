// Stand-in for GrapeCity.Spreadsheet.Cells (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Cells
    {
        public bool Locked { get; set; }
        public void Copy(global::GrapeCity.Spreadsheet.Cells destination, global::GrapeCity.Spreadsheet.ManipulationOptions options) { }
        public global::GrapeCity.Spreadsheet.ICellsItem this[int row, int col, int arg2 = default, int arg3 = default] { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.ICellsItem2 this[string arg0] { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.ICellsItem this[int index] { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.ICellsItem this[int row, object col, int arg2 = default, int arg3 = default] { get => default!; set { } }
        public void Clear(global::System.Enum arg0) { }
    }
}
