// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyGridProperty (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class PropertyGridProperty
    {
        public global::System.Type PropertyType { get; set; }
        public string Name { get; set; }
        public void Refresh() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyGridProperty ParentProperty { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyGridPropertyCollection ParentCollection { get; set; }
        public bool Show { get; set; }
        public object Value { get; set; }
        public void SetValueNoVerify(string arg0) { }
        public bool IsReadOnly { get; set; }
        public global::System.ComponentModel.PropertyDescriptor Property { get; set; }
        public PropertyGridProperty(global::System.ComponentModel.PropertyDescriptor @property, global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyDefinition propertyDefinition) { }
        public void SetValueNoVerify(object arg0) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PropertyDefinition PropertyDefinition { get; set; }
    }
}
