// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// The editor base's members are auto-properties and empty methods, so setting Text, IsReadOnly
    /// or EditMode only stores a value and triggers nothing. Its dependency properties are real WPF
    /// attached registrations of type object with no metadata, so they default to null. The
    /// same-named CLR properties are not backed by GetValue and SetValue, so a value written
    /// through TextProperty or IsReadOnlyProperty is never seen by Text or IsReadOnly, and the
    /// reverse also holds.
    /// </summary>
    public class EditBase : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ControlBase
    {
        public static readonly global::System.Windows.DependencyProperty CaretBrushProperty = global::System.Windows.DependencyProperty.RegisterAttached("CaretBrush", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase));
        public static readonly global::System.Windows.DependencyProperty IsReadOnlyProperty = global::System.Windows.DependencyProperty.RegisterAttached("IsReadOnly", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase));
        public static readonly global::System.Windows.DependencyProperty EditModeProperty = global::System.Windows.DependencyProperty.RegisterAttached("EditMode", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase));
        public static readonly global::System.Windows.DependencyProperty SelectionBrushProperty = global::System.Windows.DependencyProperty.RegisterAttached("SelectionBrush", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase));
        public static readonly global::System.Windows.DependencyProperty SelectionOpacityProperty = global::System.Windows.DependencyProperty.RegisterAttached("SelectionOpacity", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase));
        public void SelectAll() { }
        public string Text { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IEditor Editor { get; set; }
        public string SelectedText { get; set; }
        public int SelectionStart { get; set; }
        public static global::System.Windows.RoutedEvent _gpy { get; set; }
        public bool IsReadOnly { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.InputContainer EditInputContainer { get; set; }
        public static readonly global::System.Windows.DependencyProperty TextProperty = global::System.Windows.DependencyProperty.RegisterAttached("Text", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase));
        public static void EnsureTypeInitialized() { }
        public static object m_fcg(global::System.Windows.DependencyObject d, object value) => default!;
        public static object IsReadOnlyCaretVisibleProperty { get; set; }
        internal virtual void AttachFields() { }
        internal virtual void DetachFields() { }
        internal virtual object ResolveEditedValue(object valueToAssign) => default!;
        internal virtual void RefreshInputStatus() { }
        internal virtual void RestoreWatermarks() { }
        internal virtual global::System.Windows.Media.Brush AlternateForeground { get; set; }
        internal virtual void ApplyDisplayDefaults() { }
        protected virtual void OnIsActiveChanged(global::System.Windows.RoutedEventArgs e) { }
        internal virtual void OnRenderStateChanged(global::System.Windows.DependencyPropertyChangedEventArgs a) { }
        internal virtual void ResolveTemplateParts() { }
        internal virtual string ContentHostTypeName { get; set; }
        internal virtual bool TrySetContentHost() => default!;
        internal virtual bool ClearContentHost() => default!;
        public bool IsActive { get; set; }
        public void SetTextInternal(string text) { }
        public bool IsTryUpdateFromUIScope { get; set; }
        public bool IsUpdateFieldSetText { get; set; }
        public bool p_dxx { get; set; }
        public bool p_dxy { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.InputContainer InputContainer { get; set; }
        public bool HideSelection { get; set; }
        public object ScrollViewer { get; set; }
        public bool IsReadOnlyCaretVisible { get; set; }
        public bool IsCommittingValue { get; set; }
        public bool IsSubmittingDropDownValue { get; set; }
        public global::System.Windows.TextDecorationCollection TextDecorations { get; set; }
        public void SetText(string text) { }
        public bool IsUnloading { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditMode EditMode { get; set; }
        public void Select(int start, int length) { }
    }
}
