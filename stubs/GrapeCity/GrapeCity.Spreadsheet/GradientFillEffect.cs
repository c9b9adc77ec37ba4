// Stand-in for GrapeCity.Spreadsheet.GradientFillEffect (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class GradientFillEffect
    {
        public int Count { get; set; }
        public global::GrapeCity.Spreadsheet.IGradientFillEffectItem this[int i] { get => default!; set { } }
        public double Degree { get; set; }
        public static global::GrapeCity.Spreadsheet.GradientFillEffect Empty { get; set; }
        public static global::GrapeCity.Spreadsheet.GradientFillEffect Create(float degree, global::GrapeCity.Spreadsheet.GradientStop[] toArray) => default!;
        public static global::GrapeCity.Spreadsheet.GradientFillEffect Create(float fromValue, float fromYValue, float toYValue, float toValue, global::GrapeCity.Spreadsheet.Color color1, global::GrapeCity.Spreadsheet.Color color2) => default!;
    }
}
