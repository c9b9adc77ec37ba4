// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class MaskField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.Field
    {
        public static readonly global::System.Windows.DependencyProperty TextProperty = global::System.Windows.DependencyProperty.RegisterAttached("Text", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskField));
        public static void DoNothing() { }
        public bool p_gbr { get; set; }
        public string Text { get; set; }
        internal virtual int EditedCharCount { get; set; }
        internal virtual object CoerceText(object value) => default!;
        internal virtual string ComposeImeText(string newText) => default!;
        internal virtual global::AdornedTarget CreateAccessor() => default!;
        internal virtual bool IsPatternActive { get; set; }
        internal virtual void RebuildRanges() { }
        internal virtual void WriteXml(global::System.Xml.XmlWriter writer) { }
        internal virtual void ReadXml(global::System.Xml.XmlReader reader) { }
        internal virtual void SyncText() { }
        internal new virtual void OnPropertyChanged(global::System.Windows.DependencyPropertyChangedEventArgs e) { }
        internal string valueBackField;
        internal bool IsDirtyProperty(global::System.Windows.DependencyProperty property) => default!;
    }
}
