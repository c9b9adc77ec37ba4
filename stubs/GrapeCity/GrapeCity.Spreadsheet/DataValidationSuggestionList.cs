// Stand-in for GrapeCity.Spreadsheet.DataValidationSuggestionList (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DataValidationSuggestionList : global::System.Collections.IEnumerable
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public int Match(global::GrapeCity.CalcEngine.IValue val) => default!;
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => default!;
    }
}
