// Stand-in for GrapeCity.Spreadsheet.BlankFilterItem (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class BlankFilterItem
    {
        public static global::GrapeCity.Spreadsheet.BlankFilterItem Blank { get; set; }
        public bool IsChecked { get; set; }
    }
}
