// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.Field (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// A Control-based field keeps its state in auto-properties, and its update, refresh and attach
    /// methods are empty, so calling them renders, measures or notifies nothing.
    /// GetCaretBoundOnField always reports false with an empty rectangle, while IsContentFits
    /// returns null and IsInheritedValueSource returns false. UpdateVisualState() only forwards to
    /// the overridable UpdateVisualState(true).
    /// </summary>
    public class Field : global::System.Windows.Controls.Control
    {
        internal virtual void RefreshText() { }
        internal virtual void UpdateDisplay() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IUiElement UiElement { get; set; }
        public void UpdateText() { }
        public void UpdateMaskText() { }
        internal virtual global::GrapeCity.Windows.Text.ISegment Segment { get; set; }
        public bool DisableAutoVisibilityUpdate { get; set; }
        public int Index { get; set; }
        internal virtual bool IsInputable { get; set; }
        public void UpdateInputStatusInternal() { }
        public bool IsEmpty { get; set; }
        public bool IsFull { get; set; }
        public void RaiseEnterEvent() { }
        public void RaiseLeaveEvent() { }
        public void ClearInputData() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IAlternateTextFormatter AlternateTextFormatter { get; set; }
        public object IsContentFits() => default!;
        public int SegmentIndex { get; set; }
        public bool IsActive { get; set; }
        public void ReCheckFocusedRorIME() { }
        public void ProcessSetNullWhenLostKeyboardFocus() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IFieldText FieldText { get; set; }
        public void RemoveFromFieldTextContainer() { }
        public void CleanUp() { }
        internal void AttachTo(global::GrapeCity.Windows.Views.FieldsEditor arg0) { }
        public void InitRuntimeData() { }
        public void OnParentEditorSelectionChanged() { }
        public void ResetCaretPosition() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldRenderScope FieldRenderScope { get; set; }
        internal global::GrapeCity.Windows.Views.FieldsEditor Editor { get; set; }
        public bool GetCaretBoundOnField(out global::System.Windows.Rect caretBoundOnField) { caretBoundOnField = default!; return default!; }
        public string SegmentText { get; set; }
        public void DetachFromEditor() { }
        public global::System.Windows.FrameworkElement Visual { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IAffectsRefresh AffectsRefresh { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IAffectsCurrentState AffectsCurrentState { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IAffectsSegmentScope AffectsSegmentScope { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IIsFormatBlankProperty IsFormatBlankProperty { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IIsFormatLiteralProperty IsFormatLiteralProperty { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IIsFormatUnderlineProperty IsFormatUnderlineProperty { get; set; }
        public static void ClearBinding(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.Field arg0, global::System.Windows.DependencyProperty valueProperty) { }
        public void kbmji() { }
        internal virtual void OnAttached() { }
        public static void EnsureTypeInitialized() { }
        public void m_hex() { }
        public void DetachFromRenderScope() { }
        public static void ClearLocalValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDecimalPartField arg0, global::System.Windows.DependencyProperty valueProperty) { }
        public string ShownText { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_gav p_gav { get; set; }
        internal virtual string TextInternal { get; set; }
        internal virtual void UpdateEditorState() { }
        internal virtual void RefreshEditorState() { }
        public string _text { get; set; }
        public static bool IsInheritedValueSource(global::System.Windows.BaseValueSource source) => default!;
        internal virtual int GetEditableLength() => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IWatermarkVisual WatermarkVisual { get; set; }
        public string ApplyMaskString(string fullComposition) => default!;
        internal virtual void UpdateVisualState(bool animate) { }
        internal void UpdateVisualState() => UpdateVisualState(true);
        internal void OnPropertyChanged(global::System.Windows.DependencyProperty property, object newValue) { }
    }
}
