// Stand-in for GrapeCity.CalcEngine.IValuesArray (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IValuesArray
    {
        void SetValue(object[,] values);
        int RowCount { get; }
        int ColumnCount { get; }
        global::GrapeCity.CalcEngine.IValuesArrayItem this[int y, int x] { get; }
    }
}
