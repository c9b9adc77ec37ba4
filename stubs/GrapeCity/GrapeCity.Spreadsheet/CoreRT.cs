// Stand-in for GrapeCity.Spreadsheet.CoreRT (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CoreRT
    {
        public static bool IsCJKText(string text, int startIndex) => default!;
        public static unsafe int IndexOf(char* text, char value, int startIndex, int count) { for (int i = startIndex; i < startIndex + count; i++) if (text[i] == value) return i; return -1; }
    }
}
