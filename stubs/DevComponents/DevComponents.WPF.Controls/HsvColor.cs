// Stand-in for DevComponents.WPF.Controls.HsvColor (struct) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public struct HsvColor
    {
        public static global::DevComponents.WPF.Controls.HsvColor FromRgb(global::System.Windows.Media.Color value) => default!;
        public double H { get; set; }
        public double S { get; set; }
        public global::System.Windows.Media.Color ToRgb() => default!;
        public static global::System.Windows.Media.Color ToRgb(double arg0, double arg1, double arg2) => default!;
        public double V { get; set; }
    }
}
