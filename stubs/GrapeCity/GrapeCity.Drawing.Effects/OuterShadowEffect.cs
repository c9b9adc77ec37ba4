// Stand-in for GrapeCity.Drawing.Effects.OuterShadowEffect (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing.Effects
{
    public class OuterShadowEffect : global::GrapeCity.Drawing.Effects.Effect
    {
        public global::GrapeCity.Core.SchemeColor Color { get; set; }
        public double Distance { get; set; }
        public double Direction { get; set; }
    }
}
