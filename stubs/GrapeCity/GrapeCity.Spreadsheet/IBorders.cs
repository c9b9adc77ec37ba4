// Stand-in for GrapeCity.Spreadsheet.IBorders (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IBorders
    {
        global::GrapeCity.Spreadsheet.IBorder this[global::GrapeCity.Spreadsheet.BordersIndex index] { get; set; }
        void ApplyBorder(global::GrapeCity.Spreadsheet.Border empty);
        global::GrapeCity.Spreadsheet.BorderLineStyle LineStyle { get; set; }
        object Color { get; set; }
    }
}
