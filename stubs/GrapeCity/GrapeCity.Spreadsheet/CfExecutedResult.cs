// Stand-in for GrapeCity.Spreadsheet.CfExecutedResult (struct) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public struct CfExecutedResult
    {
        public global::GrapeCity.Spreadsheet.StyleFormat Format;
        public bool ClearPrintingCFs() => default!;
        public global::GrapeCity.Spreadsheet.IDatabarRule DatabarRule { get; set; }
        public global::GrapeCity.Spreadsheet.IIconSetRule IconSetRule { get; set; }
        public global::GrapeCity.Spreadsheet.CfIcon Icon { get; set; }
        public static global::GrapeCity.Spreadsheet.CfExecutedResult Empty { get; set; }
        public global::GrapeCity.CalcEngine.IFunctionVisualizer FunctionVisualizer { get; set; }
    }
}
