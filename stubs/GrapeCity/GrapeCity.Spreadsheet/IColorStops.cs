// Stand-in for GrapeCity.Spreadsheet.IColorStops (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IColorStops
    {
        void Clear();
        int Count { get; set; }
        global::GrapeCity.Spreadsheet.IColorStop this[int index] { get; }
    }
}
