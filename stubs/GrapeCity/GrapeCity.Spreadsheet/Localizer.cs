// Stand-in for GrapeCity.Spreadsheet.Localizer (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Localizer
    {
        public static global::GrapeCity.Spreadsheet.Localizer Exceptions { get; set; }
        public static global::GrapeCity.Spreadsheet.Localizer ResourceStrings { get; set; }
        public string GetLocalizedText(string arg0, string arg1 = default) => default!;
    }
}
