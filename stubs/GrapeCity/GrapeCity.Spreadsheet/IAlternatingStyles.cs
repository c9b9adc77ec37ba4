// Stand-in for GrapeCity.Spreadsheet.IAlternatingStyles (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IAlternatingStyles
    {
        bool Enabled { get; set; }
        bool IncludeHidden { get; set; }
        int Count { get; set; }
        global::GrapeCity.Spreadsheet.IStyle this[int i] { get; set; }
    }
}
