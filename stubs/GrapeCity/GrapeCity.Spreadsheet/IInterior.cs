// Stand-in for GrapeCity.Spreadsheet.IInterior (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IInterior
    {
        global::GrapeCity.Spreadsheet.Color Color { get; set; }
        global::GrapeCity.Spreadsheet.PatternType Pattern { get; set; }
        double TintAndShade { get; set; }
        global::GrapeCity.Spreadsheet.IGradient Gradient { get; }
        double PatternTintAndShade { get; set; }
        object PatternColor { get; set; }
        void ApplyInterior(global::GrapeCity.Spreadsheet.Fill empty);
    }
}
