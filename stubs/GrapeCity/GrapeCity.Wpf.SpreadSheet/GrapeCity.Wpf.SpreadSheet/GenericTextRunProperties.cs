// Stand-in for GrapeCity.Wpf.SpreadSheet.GenericTextRunProperties (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class GenericTextRunProperties : global::System.Windows.Media.TextFormatting.TextRunProperties
    {
        public static global::System.Windows.TextDecorationCollection GetTextDecorationCollection(global::System.Windows.Controls.Control spread, object arg1, ref global::GrapeCity.Spreadsheet.Font font) => default!;
        public GenericTextRunProperties(ref global::GrapeCity.Spreadsheet.Font font, global::System.Windows.Controls.Control spread) { }
        public void SetFontRenderingEmSize(double max) { }
        public override global::System.Windows.Media.Brush BackgroundBrush { get => default!; }
        public override global::System.Globalization.CultureInfo CultureInfo { get => default!; }
        public override double FontHintingEmSize { get => default!; }
        public override double FontRenderingEmSize { get => default!; }
        public override global::System.Windows.Media.Brush ForegroundBrush { get => default!; }
        public override global::System.Windows.TextDecorationCollection TextDecorations { get => default!; }
        public override global::System.Windows.Media.TextEffectCollection TextEffects { get => default!; }
        public override global::System.Windows.Media.Typeface Typeface { get => default!; }
    }
}
