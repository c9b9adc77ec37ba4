// Stand-in for GrapeCity.Spreadsheet.Charts.IAxes (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public interface IAxes
    {
        global::GrapeCity.Spreadsheet.IAxis this[global::GrapeCity.Spreadsheet.Charts.AxisType category, global::GrapeCity.Spreadsheet.Charts.AxisGroup axisGroup] { get; set; }
        int Count { get; set; }
    }
}
