// Stand-in for GrapeCity.Core.IMajor (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Core
{
    public interface IMajor
    {
        void SetFont(global::GrapeCity.Spreadsheet.Workbook workbook, string arg1);
    }
}
