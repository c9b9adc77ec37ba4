// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListTextColumn (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Declares the text-column members its callers use; in this stub all six Has checks return
    /// false, GenerateElement returns null, and the XML read and write bodies are empty.
    /// </summary>
    public class ListTextColumn : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn
    {
        public static readonly global::System.Windows.DependencyProperty FontFamilyProperty = global::System.Windows.DependencyProperty.RegisterAttached("FontFamily", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListTextColumn));
        public bool HasFontSize() => default!;
        public bool HasFontStyle() => default!;
        public bool HasFontWeight() => default!;
        public bool HasForeground() => default!;
        public bool HasTextTrimming() => default!;
        public bool HasTextWrapping() => default!;
        protected override global::System.Windows.FrameworkElement GenerateElement(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SubItem subItem) => default!;
        internal override void WriteContent(global::System.Xml.XmlWriter writer) { }
        internal override void ReadContent(global::System.Xml.XmlReader reader) { }
        public double FontSize { get; set; }
        public global::System.Windows.FontStyle FontStyle { get; set; }
        public global::System.Windows.FontWeight FontWeight { get; set; }
        public global::System.Windows.Media.Brush Foreground { get; set; }
        public global::System.Windows.TextTrimming TextTrimming { get; set; }
        public global::System.Windows.TextWrapping TextWrapping { get; set; }
    }
}
