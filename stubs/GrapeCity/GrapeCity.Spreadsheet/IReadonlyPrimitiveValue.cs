// Stand-in for GrapeCity.Spreadsheet.IReadonlyPrimitiveValue (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IReadonlyPrimitiveValue
    {
        global::GrapeCity.CalcEngine.PrimitiveValueType ValueType { get; }
        object GetLogical(object arg0, bool arg1);
        double GetNumber(object arg0, bool arg1);
        object GetText(object arg0, bool arg1);
        object GetError(object arg0);
        object GetDate(object arg0, bool arg1);
    }
}
