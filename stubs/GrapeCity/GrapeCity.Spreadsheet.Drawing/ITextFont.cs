// Stand-in for GrapeCity.Spreadsheet.Drawing.ITextFont (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface ITextFont
    {
        string Name { get; }
        bool Bold { get; }
        double Size { get; }
        bool Italic { get; }
        global::GrapeCity.Spreadsheet.Color Color { get; }
    }
}
