// Stand-in for GrapeCity.Drawing.Brush (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class Brush
    {
        public static global::GrapeCity.Drawing.Brush Empty { get; set; }
        public bool Visible { get; set; }
        public float Transparency { get; set; }
        public static global::GrapeCity.Drawing.Brush Group { get; set; }
        public bool RotateWithShape { get; set; }
        public global::GrapeCity.Spreadsheet.Color GetColor() => default!;
    }
}
