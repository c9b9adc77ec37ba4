// Stand-in for GrapeCity.CalcEngine.CellValue (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class CellValue
    {
        public void SetValue(object value) { }
    }
}
