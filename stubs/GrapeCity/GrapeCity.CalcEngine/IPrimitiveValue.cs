// Stand-in for GrapeCity.CalcEngine.IPrimitiveValue (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IPrimitiveValue
    {
        void SetValue(string originalString, bool arg1);
        object GetValue(object arg0 = default, bool arg1 = default);
        string GetText(object arg0, bool arg1);
        global::GrapeCity.CalcEngine.PrimitiveValueType ValueType { get; }
        object GetDate(object arg0, bool arg1);
        object GetError(object arg0);
        object GetLogical(object arg0, bool arg1);
        double GetNumber(object arg0, bool arg1);
        object GetTime(object arg0, bool arg1);
    }
}
