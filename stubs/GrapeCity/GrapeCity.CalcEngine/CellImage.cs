// Stand-in for GrapeCity.CalcEngine.CellImage (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class CellImage
    {
        public global::GrapeCity.CalcEngine.SizingMode Sizing { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
