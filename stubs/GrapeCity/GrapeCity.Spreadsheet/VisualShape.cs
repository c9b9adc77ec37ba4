// Stand-in for GrapeCity.Spreadsheet.VisualShape (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class VisualShape : global::System.Windows.Controls.Panel
    {
        public global::GrapeCity.Drawing.Rectangle Bounds { get; set; }
        public void Invalidate() { }
    }
}
