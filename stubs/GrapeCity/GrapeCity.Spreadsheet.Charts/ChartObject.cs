// Stand-in for GrapeCity.Spreadsheet.Charts.ChartObject (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public class ChartObject
    {
        public global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult SelectedElement { get; set; }
        public global::GrapeCity.Spreadsheet.Charts.IChart Chart { get; set; }
        public bool RightAngleAxesAvailable { get; set; }
        public bool PreferAreaThickness { get; set; }
        public bool UseBackMaterial { get; set; }
        public global::GrapeCity.Spreadsheet.Drawing.WorksheetDrawing WorksheetDrawing { get; set; }
        public void OnBeforeRightClick(global::System.Windows.Controls.Panel arg0, global::System.ComponentModel.CancelEventArgs beforeRightOpenArgs) { }
        public void Select(global::GrapeCity.Spreadsheet.Charts.ChartHitTestResult hitTest, bool arg1) { }
        public int ID { get; set; }
    }
}
