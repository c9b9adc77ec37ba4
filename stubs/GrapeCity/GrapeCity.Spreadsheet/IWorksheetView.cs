// Stand-in for GrapeCity.Spreadsheet.IWorksheetView (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorksheetView
    {
        int ZoomScale { get; set; }
        bool FreezePanes { get; set; }
        bool Split { get; set; }
        bool DisplayOutline { get; set; }
        bool DisplayGridlines { get; set; }
        bool DefaultGridlineColor { get; set; }
        int GridlineColorIndex { get; set; }
        bool DisplayHeadings { get; set; }
        int SplitColumn { get; set; }
        int SplitRow { get; set; }
        void SetActiveCell(int row, int column, bool arg2 = default, bool arg3 = default);
    }
}
