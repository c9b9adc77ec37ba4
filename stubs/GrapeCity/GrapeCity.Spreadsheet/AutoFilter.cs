// Stand-in for GrapeCity.Spreadsheet.AutoFilter (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class AutoFilter
    {
        public global::GrapeCity.Spreadsheet.Reference Range { get; set; }
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public object Container { get; set; }
        public bool FilterMode { get; set; }
        public global::GrapeCity.Spreadsheet.Sort Sort { get; set; }
        public global::GrapeCity.Spreadsheet.AutoFilterColumn this[int index] { get => default!; set { } }
    }
}
