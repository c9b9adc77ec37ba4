// Stand-in for GrapeCity.Spreadsheet.LocalImage (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class LocalImage : global::GrapeCity.CalcEngine.CellImage
    {
        public object Data { get; set; }
    }
}
