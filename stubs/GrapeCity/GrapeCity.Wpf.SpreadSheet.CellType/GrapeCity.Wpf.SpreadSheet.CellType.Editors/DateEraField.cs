// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateEraField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Declares the era field's members with no behavior: the constructor ignores its pattern
    /// argument, CreateValueHolder returns null, and the auto-properties are not linked to the
    /// registered PatternProperty and AutoOpenDropDownProperty.
    /// </summary>
    public class DateEraField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateInputField
    {
        public bool AllowDropDownOpen { get; set; }
        public bool AutoOpenDropDown { get; set; }
        public bool IsDropDownOpen { get; set; }
        public static readonly global::System.Windows.DependencyProperty PatternProperty = global::System.Windows.DependencyProperty.RegisterAttached("Pattern", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateEraField));
        public static readonly global::System.Windows.DependencyProperty AutoOpenDropDownProperty = global::System.Windows.DependencyProperty.RegisterAttached("AutoOpenDropDown", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateEraField));
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldDropDownCombo FieldDropDown { get; set; }
        public static readonly global::System.Windows.Input.RoutedUICommand p_dgm = new global::System.Windows.Input.RoutedUICommand("p_dgm", "p_dgm", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateEraField));
        public static bool operator !=(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateEraField left, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateMonthField right) => default!;
        public static bool operator ==(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateEraField left, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateMonthField right) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EraPattern Pattern { get; set; }
        public DateEraField(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EraPattern symbol = default) { }
        internal override global::CalendarHostBase CreateValueHolder() => default!;
    }
}
