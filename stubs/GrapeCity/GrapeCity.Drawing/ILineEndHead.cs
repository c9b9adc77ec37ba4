// Stand-in for GrapeCity.Drawing.ILineEndHead (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public interface ILineEndHead
    {
        global::GrapeCity.Drawing.ArrowheadStyle Type { get; }
        global::GrapeCity.Drawing.ArrowheadWidth Width { get; }
        global::GrapeCity.Drawing.ArrowheadLength Length { get; }
    }
}
