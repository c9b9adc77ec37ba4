// Stand-in for GrapeCity.Windows.Views.TextEditorBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Views
{
    internal class TextEditorBase
    {
        public TextEditorBase(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase uiScope) { }
        public static readonly global::System.Windows.DependencyProperty InstanceProperty = global::System.Windows.DependencyProperty.RegisterAttached("Instance", typeof(object), typeof(global::GrapeCity.Windows.Views.TextEditorBase));
        public void ChangeEditStatus(bool arg0) { }
        protected virtual void ProcessTextInputCore(string input) { }
        protected virtual void OnKeyExit(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.KeyExitEventArgs arg0) { }
        protected virtual void OnEnabledChanged(global::System.EventArgs e) { }
        protected internal virtual void OnBeforeEditing() { }
        internal virtual void OnKeyboardFocusChanged(global::System.Windows.Input.KeyboardFocusChangedEventArgs e) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase UiScope { get; set; }
        protected internal virtual void OnAfterEditing() { }
        protected virtual void OnHideSelectionChanged(global::System.EventArgs e) { }
        protected virtual void OnTextChanging(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.TextChangingEventArgs e) { }
        public virtual void InvalidateRenderScopeVisual() { }
        protected virtual void OnEditStatusChanged(global::FlagEventArgs e) { }
        protected internal virtual void OnCancelTextInput() { }
        public virtual void InvalidateRenderScopeMeasure() { }
        public static global::GrapeCity.Windows.Views.IExitOnLastCharProperty ExitOnLastCharProperty { get; set; }
        public static void RegisterCommandHandlers(global::System.Type @type, bool arg1) { }
        public bool OverWrite { get; set; }
        public void UpdateCaretInternal() { }
        public bool IsToggleInsertCausedByEditModeChanged { get; set; }
        protected internal virtual void ProcessInsertKey() { }
        protected internal virtual void ProcessSpaceKey() { }
        public bool Enabled { get; set; }
        public virtual int SelectionLength { get; set; }
        public bool ReadOnly { get; set; }
        public virtual bool CanUndo { get; set; }
        internal virtual bool IsIMEProcessing { get; set; }
        protected internal virtual void ProcessEnterKey() { }
        protected internal virtual void ProcessEscapeKey() { }
        protected internal virtual void OnTextInputUpdate(global::System.Windows.Input.TextCompositionEventArgs e) { }
        protected internal virtual void OnTextInputStart(global::System.Windows.Input.TextCompositionEventArgs e) { }
        public virtual int SelectionStart { get; set; }
        public virtual string Text { get; set; }
        public void ProcessTextInput(string arg0) { }
        protected internal virtual void ProcessCharKey(char c) { }
        public virtual global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditMode EditMode { get; set; }
        public virtual bool NeedRaiseTextChangingEvent { get; set; }
        public virtual int TextLength { get; set; }
        public virtual string SelectedText { get; set; }
        public virtual void ClearUndo() { }
        public virtual void Undo() { }
        public virtual void Copy() { }
        public virtual void Cut() { }
        public virtual void Paste() { }
        public virtual void Select(int start, int length) { }
        public virtual void SelectAll() { }
        public virtual void AppendText(string text) { }
        public virtual void ScrollToCaret() { }
        public virtual void Clear() { }
        protected internal virtual void ProcessBackSpaceKey() { }
        protected internal virtual void ProcessDeleteKey() { }
        protected internal virtual void ProcessTabKey() { }
        internal virtual void UpdateSelectionVisual() { }
        internal virtual void UpdateSelection(int start, int length) { }
        public virtual void InvalidateRecommendedDecorations() { }
        protected virtual void UpdateCaret() { }
        internal virtual void UpdateCaretVisual() { }
        internal virtual bool IsAreaWithinValid(object src) => default!;
        public bool IsInputEnabled { get; set; }
        public void OnKeyDown(global::System.Windows.Input.KeyEventArgs e, global::System.Windows.Input.ModifierKeys modifiers) { }
        public void OnTextComposition(global::System.Windows.Input.TextCompositionEventArgs e, global::System.Windows.Input.ModifierKeys modifiers) { }
        public void InsertText(string text, global::System.Windows.Input.ModifierKeys modifiers) { }
        public void OnLostFocus(global::System.Windows.RoutedEventArgs e, global::System.Windows.Input.ModifierKeys modifiers) { }
        public void OnFocusVisualUpdate(global::System.Windows.RoutedEventArgs e, global::System.Windows.Input.ModifierKeys modifiers) { }
        public void OnMouseDown(global::System.Windows.Input.MouseButtonEventArgs e, global::System.Windows.Input.ModifierKeys modifiers) { }
        public bool InsertMode { get; set; }
        public void OnHostMouseUp(global::System.Windows.Input.MouseButtonEventArgs e, global::System.Windows.Input.ModifierKeys modifiers) { }
        public global::System.Windows.Rect ViewOffset { get; set; }
        public global::System.Windows.Rect GetEditorBounds() => default!;
        protected internal virtual void OnTextInput(global::System.Windows.Input.TextCompositionEventArgs e) { }
        public TextEditorBase() { }
    }
}
