// Stand-in for GrapeCity.Spreadsheet.Top10Filter (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Top10Filter : global::GrapeCity.Spreadsheet.Filter
    {
        public bool TopOrder { get; set; }
        public double Value { get; set; }
        public bool FilterByPercent { get; set; }
        public object FilterValue { get; set; }
    }
}
