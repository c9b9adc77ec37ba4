// Stand-in for GrapeCity.Drawing.IVisualShape (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public interface IVisualShape
    {
        global::GrapeCity.Drawing.IVisualShape Parent { get; }
        bool ClipToBounds { get; set; }
        global::GrapeCity.Drawing.Rectangle Bounds { get; set; }
    }
}
