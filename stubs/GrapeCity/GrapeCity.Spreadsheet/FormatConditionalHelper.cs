// Stand-in for GrapeCity.Spreadsheet.FormatConditionalHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class FormatConditionalHelper
    {
        public static global::GrapeCity.Spreadsheet.AboveBelow GetAboveBelow(global::GrapeCity.Spreadsheet.ClassicCfRule cfRule) => default!;
        public static string GetFormula(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference[] referenes, global::GrapeCity.Spreadsheet.CfRule cfRule, int arg3) => default!;
    }
}
