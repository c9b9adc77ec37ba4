// Stand-in for GrapeCity.Spreadsheet.GradientInfo (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class GradientInfo
    {
        public global::GrapeCity.Spreadsheet.IInterior _interior { get; set; }
        public global::GrapeCity.Spreadsheet.Workbook _workbook { get; set; }
        public void Attach(global::GrapeCity.Spreadsheet.IInterior interior, global::GrapeCity.Spreadsheet.Workbook workbook) { }
    }
}
