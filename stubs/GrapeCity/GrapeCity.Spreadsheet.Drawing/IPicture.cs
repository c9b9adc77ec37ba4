// Stand-in for GrapeCity.Spreadsheet.Drawing.IPicture (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{

    public interface IPicture
    {
        global::GrapeCity.CalcEngine.SizingMode Sizing { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        string AlternateText { get; set; }
    }
}
