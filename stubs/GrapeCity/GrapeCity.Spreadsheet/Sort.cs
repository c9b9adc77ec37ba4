// Stand-in for GrapeCity.Spreadsheet.Sort (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Sort : global::GrapeCity.Spreadsheet.ISortFields
    {
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public global::GrapeCity.Spreadsheet.Reference Range { get; set; }
        public int Count { get; set; }
        public bool MatchCase { get; set; }
        public global::GrapeCity.Spreadsheet.SortOrientation Orientation { get; set; }
        public global::GrapeCity.Spreadsheet.ISortFields SortFields { get; set; }
        public global::GrapeCity.Spreadsheet.SortMethod SortMethod { get; set; }
        public void Clear() { }
        public global::GrapeCity.Spreadsheet.YesNoGuess Header { get; set; }
        public global::GrapeCity.Spreadsheet.Reference Rng { get; set; }
        global::GrapeCity.Spreadsheet.IAdd global::GrapeCity.Spreadsheet.ISortFields.Add(int key, global::GrapeCity.Spreadsheet.SortOn sortOn, global::GrapeCity.Spreadsheet.SortOrder order, global::GrapeCity.Spreadsheet.SortDataOption dataOption) => default!;
        global::GrapeCity.Spreadsheet.ISortField global::GrapeCity.Spreadsheet.ISortFields.this[int i] { get => default!; set { } }
    }
}
