// Stand-in for GrapeCity.Spreadsheet.Drawing.IConnectors (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface IConnectors
    {
        int Length { get; }
        global::GrapeCity.Spreadsheet.Drawing.ConnectionShape this[int j] { get; set; }
    }
}
