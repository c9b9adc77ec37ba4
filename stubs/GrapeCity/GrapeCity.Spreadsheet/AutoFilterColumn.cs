// Stand-in for GrapeCity.Spreadsheet.AutoFilterColumn (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class AutoFilterColumn : global::GrapeCity.Spreadsheet.IFilter
    {
        public global::GrapeCity.Spreadsheet.Filter ActiveFilter { get; set; }
        public int FilterCount { get; set; }
        public global::GrapeCity.Spreadsheet.FilterData GetFilterData(bool arg0 = false, int maxItems = int.MaxValue) => default!;
        public static global::GrapeCity.Spreadsheet.FilterData GetFilterData(global::GrapeCity.Spreadsheet.Worksheet worksheet, int index, int start, int end, int maxItems, bool arg5 = false) => default!;
        object global::GrapeCity.Spreadsheet.IFilter.Criteria1 { get => default!; }
    }
}
