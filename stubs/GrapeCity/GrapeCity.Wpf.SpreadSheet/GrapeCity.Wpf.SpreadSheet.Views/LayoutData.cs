// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.LayoutData (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views
{
    public class LayoutData
    {
        public static global::GrapeCity.Wpf.SpreadSheet.CellData CreateCellDataFromModelIndexes(global::GrapeCity.Spreadsheet.Worksheet worksheet, int modelRow, int modelColumn, bool? arg3 = default) => default!;
        internal global::GrapeCity.Wpf.SpreadSheet.Views.LayoutModel GetRowLayoutModel(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType viewportType) => default!;
        internal global::GrapeCity.Wpf.SpreadSheet.Views.LayoutModel GetColumnLayoutModel(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType viewportType) => default!;
        public int ConvertViewIndexToModelIndex(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType rowViewportType, int row, bool arg2) => default!;
        internal global::GrapeCity.Wpf.SpreadSheet.RowData CreateNewRowData(global::GrapeCity.Spreadsheet.Worksheet worksheet) => default!;
        internal global::GrapeCity.Wpf.SpreadSheet.RowData CreateRowData(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row) => default!;
        public double Zoom { get; set; }
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public double MaxLayoutColumnWidth { get; set; }
        public LayoutData(global::GrapeCity.Spreadsheet.ISheet worksheet, int zoom, double maxLayoutColumnWidth) { }
        public double NewRowHeight { get; set; }
        public global::System.Windows.Media.Brush Background { get; set; }
        public bool ConvertModelReferenceToViewReference(global::GrapeCity.Spreadsheet.Reference absoluteRange, out global::GrapeCity.Spreadsheet.Reference viewCoord) { viewCoord = default!; return default!; }
        internal global::GrapeCity.Wpf.SpreadSheet.Views.IDisplayColumnLayoutItems DisplayColumnLayoutItems { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.Views.IDisplayRowLayoutItems DisplayRowLayoutItems { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.Views.LayoutItem[] ColumnHeaderDisplayRowLayoutItems { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.Views.LayoutItem[] RowHeaderDisplayColumnLayoutItems { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.ColumnData CreateColumnData(int columnIndex) => default!;
        public static global::GrapeCity.Wpf.SpreadSheet.CellData CreateCellDataFromModelIndexes(global::GrapeCity.Spreadsheet.Worksheet worksheet, int modelRow, bool modelColumn, bool arg3 = default) => default!;
    }
}
