// Stand-in for GrapeCity.CalcEngine.ArrayHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class ArrayHelper
    {
        public static T[] Clone<T>(T[] array) => array == null ? null : (T[])array.Clone();
    }
}
