// Stand-in for GrapeCity.CalcEngine.IValuesArrayItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{

    public interface IValuesArrayItem : global::GrapeCity.CalcEngine.IPrimitiveValue
    {
        new void SetValue(string value, bool semanticEquals);
    }
}
