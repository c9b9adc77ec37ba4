// Stand-in for GrapeCity.Spreadsheet.IconSetCfRule (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class IconSetCfRule : global::GrapeCity.Spreadsheet.CfRule
    {
        public global::GrapeCity.Spreadsheet.IconSetType IconSet { get; set; }
        public bool ShowIconOnly { get; set; }
        public bool IsReversed() => default!;
        public int GetIconsCount() => default!;
        public global::GrapeCity.Spreadsheet.CfIcon GetIcon(int arg0) => default!;
        public global::GrapeCity.Spreadsheet.CfValue GetValue(int i) => default!;
        public IconSetCfRule(global::GrapeCity.Spreadsheet.IconSetType iconSetType) { }
    }
}
