// Stand-in for GrapeCity.Spreadsheet.FontStyle (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class FontStyle
    {
        public static global::GrapeCity.Spreadsheet.FontStyle Bold { get; set; }
        public static global::GrapeCity.Spreadsheet.FontStyle Italic { get; set; }
        public static object Strikethrough { get; set; }
        public static object None { get; set; }
    }
}
