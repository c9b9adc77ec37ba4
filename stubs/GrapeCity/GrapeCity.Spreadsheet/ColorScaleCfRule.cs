// Stand-in for GrapeCity.Spreadsheet.ColorScaleCfRule (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ColorScaleCfRule : global::GrapeCity.Spreadsheet.CfRule
    {
        public int ValuesCount { get; set; }
        public global::GrapeCity.Spreadsheet.CfValue GetValue(int arg0) => default!;
        public global::GrapeCity.Spreadsheet.Color GetColor(int arg0) => default!;
    }
}
