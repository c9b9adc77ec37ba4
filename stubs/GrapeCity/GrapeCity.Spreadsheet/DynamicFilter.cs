// Stand-in for GrapeCity.Spreadsheet.DynamicFilter (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DynamicFilter : global::GrapeCity.Spreadsheet.Filter
    {
        public global::GrapeCity.Spreadsheet.DynamicFilterType Type { get; set; }
        public global::GrapeCity.Spreadsheet.CustomFilter ToCustomFilter() => default!;
    }
}
