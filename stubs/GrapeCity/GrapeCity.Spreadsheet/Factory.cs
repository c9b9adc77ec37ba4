// Stand-in for GrapeCity.Spreadsheet.Factory (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Declares the engine's virtual factory hooks for workbook sets, workbooks, sheets, styles,
    /// drawings and exporters, but each one ignores its arguments and returns default unless a
    /// subclass overrides it.
    /// </summary>
    public class Factory
    {
        protected virtual global::GrapeCity.Spreadsheet.WorkbookSet GetWorkbookSet(global::System.Globalization.CultureInfo culture) => default!;
        protected virtual global::GrapeCity.Spreadsheet.Workbook GetWorkbook(global::GrapeCity.Spreadsheet.WorkbookSet workbookSet, bool legacyMode) => default!;
        protected virtual global::GrapeCity.Spreadsheet.Worksheet GetWorksheet(string worksheetName, global::GrapeCity.Spreadsheet.WorksheetType sheetType = default, global::GrapeCity.Spreadsheet.Workbook workbook = default) => default!;
        protected virtual global::GrapeCity.Spreadsheet.Styles GetStyles(global::GrapeCity.Spreadsheet.Workbook workbook, bool legacyMode) => default!;
        public virtual global::GrapeCity.Spreadsheet.Drawing.WorksheetDrawing CreateWorksheetDrawing(global::GrapeCity.Spreadsheet.Worksheet worksheet) => default!;
        public virtual global::GrapeCity.Drawing.IDrawingVisual CreateDrawingVisual(int width, int height, global::GrapeCity.Spreadsheet.CopyPictureFormat displayFormat, bool compatible, global::GrapeCity.Spreadsheet.Drawing.IShape shape, bool makeTransparent = default) => default!;
        public virtual global::GrapeCity.Spreadsheet.ICellExporter GetCellExporter() => default!;
    }
}
