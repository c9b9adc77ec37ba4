// Stand-in for GrapeCity.CalcEngine.Wildcard (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class Wildcard
    {
        public static bool IsWildcardPattern(string keyword) => default!;
        public static global::GrapeCity.CalcEngine.WildcardToken[] ParseTokens(string pattern, bool arg1) => default!;
        public static bool IsMatch(global::GrapeCity.CalcEngine.WildcardToken[] tokens, string caption, bool arg2, int arg3, global::System.StringComparison currentCultureIgnoreCase) => default!;
    }
}
