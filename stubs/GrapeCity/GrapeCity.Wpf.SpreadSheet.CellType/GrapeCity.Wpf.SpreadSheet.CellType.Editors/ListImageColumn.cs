// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListImageColumn (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ListImageColumn : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn
    {
        public bool HasStretch() => default!;
        protected override global::System.Windows.FrameworkElement GenerateElement(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SubItem subItem) => default!;
        internal override void WriteContent(global::System.Xml.XmlWriter writer) { }
        internal override void ReadContent(global::System.Xml.XmlReader reader) { }
        public global::System.Windows.Media.Stretch Stretch { get; set; }
    }
}
