// Stand-in for GrapeCity.Spreadsheet.CfIcon (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CfIcon
    {
        public bool IsNoIcon() => default!;
        public global::GrapeCity.Spreadsheet.IconSetType IconSet { get; set; }
        public int IconId { get; set; }
        public static global::GrapeCity.Spreadsheet.CfIcon NoIcon { get; set; }
        public CfIcon(global::GrapeCity.Spreadsheet.IconSetType threeArrowsColored, int arg1) { }
    }
}
