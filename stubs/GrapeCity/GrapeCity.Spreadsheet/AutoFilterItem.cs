// Stand-in for GrapeCity.Spreadsheet.AutoFilterItem (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class AutoFilterItem
    {
        public bool? IsChecked { get; set; }
        public global::GrapeCity.Spreadsheet.AutoFilterItemCollection Children { get; set; }
        public int FilterDataIndex { get; set; }
        public string DisplayText { get; set; }
        public AutoFilterItem(global::GrapeCity.Spreadsheet.AutoFilterItem parent) { }
        public object Criterion { get; set; }
        public object Parent { get; set; }
        public global::GrapeCity.Spreadsheet.DateTimeGrouping DateTimeGroup { get; set; }
        public int Level { get; set; }
        public AutoFilterItem() { }
    }
}
