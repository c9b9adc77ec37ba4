// Stand-in for GrapeCity.Spreadsheet.UI.Clipboard (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public class Clipboard
    {
        public static bool IsAvailable(string arg0) => default!;
        public static void Clear() { }
        public static bool IsAvailable(int arg0) => default!;
    }
}
