// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsInputContainer (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Watermark and alignment settings are auto-properties over the InputContainer base. Its
    /// scroll and collection-change methods do nothing, EnsureScrollViewer hands back null, and
    /// FullCompositionText is always null.
    /// </summary>
    internal class FieldsInputContainer : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.InputContainer
    {
        public FieldsInputContainer(global::GrapeCity.Windows.Views.TextEditorBase editorView) : base(editorView) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.Field WatermarkHolder { get; set; }
        public void OnDisplayFieldsCollectionChanged(global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { }
        public bool ShouldShowAlternateText { get; set; }
        public global::System.Windows.HorizontalAlignment FieldsHorizontalAlignment { get; set; }
        public global::System.Windows.VerticalAlignment FieldsVerticalAlignment { get; set; }
        public bool ShouldShowDisplayFields { get; set; }
        public void OnFieldsCollectionChanged(global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { }
        public void ScrollToCaret() { }
        public void AutoScroll() { }
        public bool IsScopeWithin(global::System.Windows.DependencyObject visualHit) => default!;
        public void AttachWatermarkHolder() { }
        public void DetachWatermarkHolder() { }
        public string WatermarkText { get; set; }
        internal global::System.Windows.UIElement GetInputContainerAdorner(Adorners adorner) => default!;
        internal override void EnsureScrollViewer(out global::System.Windows.Controls.ScrollViewer scrollViewer) { scrollViewer = default!; }
        internal override string FullCompositionText { get => default!; }
        internal enum Adorners { CaretElement }
        public global::System.Windows.Media.Brush WatermarkForeground { get; set; }
    }
}
