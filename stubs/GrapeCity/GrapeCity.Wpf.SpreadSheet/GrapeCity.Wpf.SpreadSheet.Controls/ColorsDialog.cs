// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.ColorsDialog (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class ColorsDialog
    {
        public global::System.Windows.Media.Color CurrentColor { get; set; }
        public global::System.Windows.WindowStartupLocation WindowStartupLocation { get; set; }
        public bool? ShowDialog() => default!;
        public global::System.Windows.Media.Color? SelectedColor { get; set; }
        public global::System.Windows.Window Owner { get; set; }
    }
}
