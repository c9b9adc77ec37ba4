// Stand-in for DevComponents.WPF.Controls.PropertyGridProperty (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Keeps the target and definition given to the constructor. Every other member only stores
    /// values; Refresh and SetValueNoVerify do nothing, and ValueChanged and PropertyChanged are
    /// never raised in this stub.
    /// </summary>
    public class PropertyGridProperty : global::System.ComponentModel.INotifyPropertyChanged
    {
        public string Category { get; set; }
        public global::DevComponents.WPF.Controls.EditorDescriptor EditorDescriptor { get; set; }
        public bool IsNullable { get; set; }
        public bool IsReadOnly { get; set; }
        public string Name { get; set; }
        public global::DevComponents.WPF.Controls.PropertyGridPropertyCollection ParentCollection { get; set; }
        public global::DevComponents.WPF.Controls.PropertyGridProperty ParentProperty { get; set; }
        public global::System.ComponentModel.PropertyDescriptor Property { get; set; }
        public global::DevComponents.WPF.Controls.PropertyDefinition PropertyDefinition { get; set; }
        public global::System.Type PropertyType { get; set; }
        public void Refresh() { }
        public void SetValueNoVerify(object value) { }
        public class PropertyContainer : global::DevComponents.WPF.Controls.PropertyGridItem
        {
            public global::DevComponents.WPF.Controls.PropertyGridEditor Editor { get; set; }
        }
        public bool Show { get; set; }
        public object Target { get; set; }
        public global::System.ComponentModel.TypeConverter TypeConverter { get; set; }
        public global::System.Func<global::DevComponents.WPF.Controls.PropertyGridProperty, string> ValidationCallback { get; set; }
        public object Value { get; set; }
        public event global::System.EventHandler ValueChanged;
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public PropertyGridProperty(object target, global::DevComponents.WPF.Controls.PropertyDefinition definition) { Target = target; PropertyDefinition = definition; }
    }
}
