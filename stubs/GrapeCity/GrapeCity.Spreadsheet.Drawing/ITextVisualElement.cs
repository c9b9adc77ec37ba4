// Stand-in for GrapeCity.Spreadsheet.Drawing.ITextVisualElement (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface ITextVisualElement
    {
        global::GrapeCity.Spreadsheet.Drawing.IBounds Bounds { get; }
    }
}
