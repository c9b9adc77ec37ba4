// Stand-in for GrapeCity.Spreadsheet.CustomFilter (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CustomFilter : global::GrapeCity.Spreadsheet.Filter
    {
        public global::GrapeCity.Spreadsheet.CustomFilterCriteria Criteria2 { get; set; }
        public global::GrapeCity.Spreadsheet.CustomFilterCriteria Criteria1 { get; set; }
        public bool And { get; set; }
    }
}
