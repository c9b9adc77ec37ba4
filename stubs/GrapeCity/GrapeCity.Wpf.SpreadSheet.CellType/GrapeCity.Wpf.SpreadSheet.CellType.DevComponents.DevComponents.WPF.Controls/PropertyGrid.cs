// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyGrid (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class PropertyGrid : global::System.Windows.Controls.Control
    {
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyDefinitionCollection PropertyDefinitions { get; set; }
        public global::System.Collections.Generic.IEnumerable<string> IgnoredCategories { get; set; }
        public global::System.Collections.Generic.IEnumerable<string> IgnoredProperties { get; set; }
        public global::System.ComponentModel.AttributeCollection BrowsableAttributes { get; set; }
        public event global::System.Action<object, object> SelectedObjectChanged;
        public event global::System.Action<object, object> SelectedObjectsChanged;
        public bool IsLoaded { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ISelectedObjects SelectedObjects { get; set; }
        public object SelectedObject { get; set; }
        public bool ShowReadOnlyProperties { get; set; }
        public bool ShowAttachedDependencyProperties { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IDispatcher Dispatcher { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IFindContainer FindContainer(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyGridProperty @property, bool arg1) => default!;
    }
}
