// Stand-in for GrapeCity.Drawing.CombinedBrush (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class CombinedBrush : global::GrapeCity.Drawing.Brush
    {
        public int Count { get; set; }
        public global::GrapeCity.Drawing.Brush this[int i] { get => default!; set { } }
    }
}
