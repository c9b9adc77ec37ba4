// Stand-in for GrapeCity.Spreadsheet.DateGroupItem (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DateGroupItem
    {
        public bool IsMatched(global::System.DateTime v) => default!;
        public DateGroupItem(global::GrapeCity.Spreadsheet.DateTimeGrouping second, int year, int month, int day, int hour, int minute, int second2) { }
        public int CompareTo(global::GrapeCity.Spreadsheet.DateGroupItem other) => default;
    }
}
