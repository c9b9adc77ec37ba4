// Stand-in for GrapeCity.CalcEngine.IPrimitiveValue (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IPrimitiveValue : global::GrapeCity.CalcEngine.IReadonlyPrimitiveValue
    {
        void SetValue(double value, bool calculateOnlyIfDirty);
        void SetValue(object value, bool calculateOnlyIfDirty);
        void SetValue(bool value);
        void SetValue(global::System.DateTime value);
        void SetValue(global::System.TimeSpan value);
        void SetValue(global::GrapeCity.CalcEngine.CalcError error);
        void SetValue(global::GrapeCity.CalcEngine.IEvaluationContext context, double value);
        void SetValue(global::GrapeCity.CalcEngine.IEvaluationContext context, string value);
        void SetValue(string value, bool calculateOnlyIfDirty);
        object GetValue(object arg0 = default, bool arg1 = default);
    }
}
