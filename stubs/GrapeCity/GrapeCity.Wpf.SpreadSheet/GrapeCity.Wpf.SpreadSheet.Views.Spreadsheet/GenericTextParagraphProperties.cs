// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.GenericTextParagraphProperties (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// In this stub the constructor and both setters ignore their arguments, and every override
    /// returns its type's default, such as null, false or zero.
    /// </summary>
    public class GenericTextParagraphProperties : global::System.Windows.Media.TextFormatting.TextParagraphProperties
    {
        public GenericTextParagraphProperties(global::System.Windows.FlowDirection arg0, global::System.Windows.TextAlignment arg1, bool arg2, bool arg3, global::System.Windows.Media.TextFormatting.TextRunProperties textRunProperties, global::System.Windows.TextWrapping arg5, int arg6, int arg7) { }
        public void SetTextWrapping(global::System.Windows.TextWrapping wrap) { }
        public void SetTextAlignment(global::System.Windows.TextAlignment center) { }
        public override global::System.Windows.Media.TextFormatting.TextRunProperties DefaultTextRunProperties { get => default!; }
        public override bool FirstLineInParagraph { get => default!; }
        public override global::System.Windows.FlowDirection FlowDirection { get => default!; }
        public override double Indent { get => default!; }
        public override double LineHeight { get => default!; }
        public override global::System.Windows.TextAlignment TextAlignment { get => default!; }
        public override global::System.Windows.Media.TextFormatting.TextMarkerProperties TextMarkerProperties { get => default!; }
        public override global::System.Windows.TextWrapping TextWrapping { get => default!; }
    }
}
