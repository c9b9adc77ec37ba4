// Stand-in for GrapeCity.Drawing.SolidColorBrush (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class SolidColorBrush : global::GrapeCity.Drawing.Brush
    {
        public global::GrapeCity.Core.SchemeColor Color { get; set; }
    }
}
