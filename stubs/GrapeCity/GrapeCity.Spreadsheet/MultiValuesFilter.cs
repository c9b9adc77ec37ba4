// Stand-in for GrapeCity.Spreadsheet.MultiValuesFilter (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class MultiValuesFilter : global::GrapeCity.Spreadsheet.Filter
    {
        public bool FilterByBlank { get; set; }
        public int DateGroupItemCount { get; set; }
        public int TextItemCount { get; set; }
        public string GetTextItem(int i) => default!;
        public global::GrapeCity.Spreadsheet.DateGroupItem GetDateGroupItem(int i) => default!;
        public global::GrapeCity.Spreadsheet.CustomFilter ToCustomFilter() => default!;
    }
}
