// Stand-in for DevComponents.WPF.Controls.PropertyGrid (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Declares the grid's settings as plain stored properties. In this stub FindContainer and
    /// GetLastItemInCategory return null, and the two selection events are never raised.
    /// </summary>
    public class PropertyGrid : global::System.Windows.Controls.Control
    {
        public global::System.ComponentModel.AttributeCollection BrowsableAttributes { get; set; }
        public global::System.Collections.Generic.IEnumerable<string> IgnoredCategories { get; set; }
        public global::System.Collections.Generic.IEnumerable<string> IgnoredProperties { get; set; }
        public global::DevComponents.WPF.Controls.PropertyDefinitionCollection PropertyDefinitions { get; set; }
        public object SelectedObject { get; set; }
        public event global::System.EventHandler SelectedObjectChanged;
        public global::System.Collections.IList SelectedObjects { get; set; }
        public event global::System.EventHandler SelectedObjectsChanged;
        public bool ShowAttachedDependencyProperties { get; set; }
        public bool ShowReadOnlyProperties { get; set; }
        public global::DevComponents.WPF.Controls.PropertyGridProperty.PropertyContainer FindContainer(global::DevComponents.WPF.Controls.PropertyGridProperty gridProp) => default!;
        public bool ShowCategories { get; set; }
        public bool AlwaysTabIntoEditor { get; set; }
        public global::DevComponents.WPF.Controls.PropertyGridItem GetLastItemInCategory(global::DevComponents.WPF.Controls.PropertyGridItem item) => default!;
    }
}
