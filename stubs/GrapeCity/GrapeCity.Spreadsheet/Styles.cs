// Stand-in for GrapeCity.Spreadsheet.Styles (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Declares the style members the WPF control calls; every value-returning method and indexer
    /// here yields default (null, zero or false), void methods do nothing, and only the
    /// auto-properties keep what is assigned.
    /// </summary>
    public class Styles
    {
        public static float GetBorderLineWidth(global::GrapeCity.Spreadsheet.BorderLineStyle borderLineStyle) => default!;
        public Styles(global::GrapeCity.Spreadsheet.Workbook workbook) { }
        public global::GrapeCity.Spreadsheet.IWorkbook Workbook { get; set; }
        protected virtual global::GrapeCity.Spreadsheet.IExtension<global::GrapeCity.Spreadsheet.Styles> CreateExtension(global::System.Xml.XmlReader reader, global::GrapeCity.Spreadsheet.IO.OpenXml.ImportContext context, global::System.Guid key) => default!;
        public static void CompositeCfFill(ref global::GrapeCity.Spreadsheet.Fill sampleCell, ref global::GrapeCity.Spreadsheet.Fill fill) { }
        public static void CompositeCfFill(ref global::GrapeCity.Spreadsheet.Fill sampleCell, global::GrapeCity.Spreadsheet.Fill fill) { }
        protected virtual int GetPreferredRowHeight(ref global::GrapeCity.Spreadsheet.Font font, bool autoFit = default) => default!;
        protected virtual int GetDefaultRowHeaderWidth() => default!;
        public global::GrapeCity.Spreadsheet.StyleFormat NormalStyle { get; set; }
        public global::GrapeCity.Spreadsheet.GradientFillEffect GetGradientEffect(global::GrapeCity.Spreadsheet.Fill fill) => default!;
        public bool IsSameAsNormalFill(ref global::GrapeCity.Spreadsheet.Fill currentFill) => default!;
        public global::GrapeCity.Spreadsheet.IAlternatingColumns AlternatingColumns { get; set; }
        public global::GrapeCity.Spreadsheet.IAlternatingRows AlternatingRows { get; set; }
        public bool TryGetBuiltInStyle(string strStyle, out global::GrapeCity.Spreadsheet.BuiltInStyle style) { style = default!; return default!; }
        public void GetRenderStyle(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int col, int arg3, out global::GrapeCity.Spreadsheet.CfExecutedResult activeCellformat) { activeCellformat = default!; }
        public int PixelsPerIndent { get; set; }
        public static global::GrapeCity.Spreadsheet.StyleFormat GetCommonStyle(global::GrapeCity.Spreadsheet.Worksheet activeSheet, int row, double column, int row2, int column2, out bool? isDefultStyle, bool arg6 = default) { isDefultStyle = default!; return default!; }
        public string GenerateUniqueTableStyleName(string nameLocal) => default!;
        public global::GrapeCity.Spreadsheet.Fill CreateGradientFill(global::GrapeCity.Spreadsheet.GradientFillEffect gradientFillEffect) => default!;
        public void Merge(global::GrapeCity.Spreadsheet.IWorkbook workbook, global::GrapeCity.Spreadsheet.YesNoCancel no) { }
        public void Normalize(ref global::GrapeCity.Spreadsheet.CfExecutedResult executedResult) { }
        public bool GetRenderStyle(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int col, global::GrapeCity.Spreadsheet.CellRenderOptions arg3, out global::GrapeCity.Spreadsheet.CfExecutedResult activeCellformat) { activeCellformat = default!; return default!; }
        private global::GrapeCity.Spreadsheet.StyleFormat _normalStyle;
        /// <summary>
        /// The ref points at the private field, not at the NormalStyle auto-property, so writing
        /// through it leaves NormalStyle unchanged in this stub.
        /// </summary>
        public ref global::GrapeCity.Spreadsheet.StyleFormat GetNormalStyleRef() => ref _normalStyle;
        public int BuiltInVisibleCount { get; set; }
        public static void Composite(ref global::GrapeCity.Spreadsheet.StyleFormat formatProvider, ref global::GrapeCity.Spreadsheet.StyleFormat _styleFormat) { }
        public int Count { get; set; }
        public global::GrapeCity.Spreadsheet.StyleFormat GetStyleFormat(global::GrapeCity.Spreadsheet.IStyle _style) => default!;
        public static bool IsHidden(global::GrapeCity.Spreadsheet.IStyle style) => default!;
        public void Modify(string name, global::GrapeCity.Spreadsheet.StyleFormat styleFormat, bool arg2) { }
        public global::GrapeCity.Spreadsheet.IStyle this[string name] => default!;
        public global::GrapeCity.Spreadsheet.IStyle this[global::GrapeCity.Spreadsheet.BuiltInStyle style] => default!;
        public global::GrapeCity.Spreadsheet.IStyle this[int index] => default!;
        public global::GrapeCity.Spreadsheet.IStyle Add(string name, string basedOn) => default!;
        public void Normalize(ref global::GrapeCity.Spreadsheet.StyleFormat styleFormat) { }
    }
}
