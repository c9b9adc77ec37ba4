// Stand-in for GrapeCity.CalcEngine.EmptyArray (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class EmptyArray<T>
    {
        public static T[] Instance { get; set; }
    }
}
