// Stand-in for GrapeCity.CalcEngine.StringBuilderCache (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class StringBuilderCache
    {
        public static global::System.Text.StringBuilder Acquire(int arg0 = default) => default!;
        public static string GetStringAndRelease(global::System.Text.StringBuilder sb) => default!;
    }
}
