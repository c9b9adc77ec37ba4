// Stand-in for GrapeCity.Spreadsheet.IRange (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IRange
    {
        bool HasArray { get; }
        bool? HasFormula { get; }
        string Formula2 { get; set; }
        string FormulaArray { get; set; }
        string FormattedValue { get; }
        global::GrapeCity.Spreadsheet.IRange Find(string what, global::GrapeCity.Spreadsheet.IRange after, global::GrapeCity.Spreadsheet.FindLookIn lookIn, global::GrapeCity.Spreadsheet.LookAt lookAt, global::GrapeCity.Spreadsheet.SearchOrder searchOrder, global::GrapeCity.Spreadsheet.SearchDirection searchDirection, bool matchCase);
        global::GrapeCity.Spreadsheet.IRange FindNext(global::GrapeCity.Spreadsheet.IRange after);
        void Select();
        string Address();
        void Copy(global::GrapeCity.Spreadsheet.IRange destination, global::GrapeCity.Spreadsheet.ManipulationOptions options);
        global::GrapeCity.Spreadsheet.Drawing.IPicture InsertPictureInCell(global::System.IO.Stream stream);
        global::GrapeCity.Spreadsheet.IBorders Borders { get; }
        global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; }
        int Row { get; }
        int Column { get; }
        bool Hidden { get; set; }
        bool WrapText { get; set; }
        global::GrapeCity.Spreadsheet.VerticalAlignment VerticalAlignment { get; set; }
        global::GrapeCity.Spreadsheet.IIRangeStyle Style { get; }
        void ApplyStyle(string value);
        bool ShrinkToFit { get; set; }
        int Orientation { get; set; }
        string NumberFormat { get; set; }
        bool Locked { get; set; }
        global::GrapeCity.Spreadsheet.IInterior Interior { get; }
        global::GrapeCity.Spreadsheet.IFont Font { get; }
        int IndentLevel { get; set; }
        global::GrapeCity.Spreadsheet.HorizontalAlignment HorizontalAlignment { get; set; }
        global::GrapeCity.Spreadsheet.ICellType CellType { get; set; }
        global::GrapeCity.Spreadsheet.IIRangeItem this[int num, int i] { get; set; }
        global::GrapeCity.Spreadsheet.IPivotCell PivotCell { get; }
        string Formula { get; set; }
        int Row2 { get; }
        int Column2 { get; }
        int RowCount { get; }
        int ColumnCount { get; }
        bool MergeCells { get; }
        global::GrapeCity.Spreadsheet.IAreas Areas { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotTable PivotTable { get; }
        object Value { get; set; }
        string Address(bool arg0, bool arg1, global::GrapeCity.Spreadsheet.ReferenceStyle refRstyle = global::GrapeCity.Spreadsheet.ReferenceStyle.A1, bool arg3 = default, global::GrapeCity.Spreadsheet.CellReference contextCell = default, bool arg5 = default);
        global::GrapeCity.Spreadsheet.Cells Cells { get; }
        global::GrapeCity.Spreadsheet.IDisplayFormat DisplayFormat { get; }
        void Clear(object style);
        global::GrapeCity.Spreadsheet.IPivotItem PivotItem { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotField PivotField { get; }
        void ApplyNumberFormat(global::GrapeCity.Spreadsheet.NumberFormat numberFormat);
        string Text { get; set; }
        int Count { get; }
        global::GrapeCity.Spreadsheet.IRange this[int i] { get; set; }
        void ApplyStyle(global::GrapeCity.Spreadsheet.BuiltInStyle value);
        global::GrapeCity.Spreadsheet.MergePolicy MergePolicy { get; set; }
        global::GrapeCity.Spreadsheet.PageBreak PageBreak { get; set; }
        bool Resizable { get; set; }
        int ColumnWidth { get; set; }
        global::GrapeCity.Spreadsheet.IRange Columns { get; set; }
        global::GrapeCity.Spreadsheet.IFormatConditions FormatConditions { get; set; }
        void Merge(bool arg0, bool arg1, bool arg2);
        double RowHeight { get; set; }
        global::GrapeCity.Spreadsheet.IRange Rows { get; set; }
        global::GrapeCity.Spreadsheet.ITable Table { get; set; }
        global::GrapeCity.Spreadsheet.IRange Resize(int rowSize, int columnSize);
        void BorderAround(global::GrapeCity.Spreadsheet.BorderLineStyle lineStyle, global::GrapeCity.Spreadsheet.Color color);
        void Insert(global::GrapeCity.Spreadsheet.InsertShiftDirection shift, global::GrapeCity.Spreadsheet.InsertFormatOrigin copyOrigin);
        void Delete(global::GrapeCity.Spreadsheet.DeleteShiftDirection shift);
    }
}
