// Stand-in for GrapeCity.Spreadsheet.Drawing.ResizeModes (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    [System.Flags]
    public enum ResizeModes
    {
        Vertically = 1,
        Horizontally = 1 << 1,
    }
}
