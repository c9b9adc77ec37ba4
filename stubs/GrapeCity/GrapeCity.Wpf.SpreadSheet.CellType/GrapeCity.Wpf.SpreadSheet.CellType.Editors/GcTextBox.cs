// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Imitates the library's text-box editor for the cell types: it registers each
    /// dependency-property field as an attached property of type object, keeps other values in
    /// plain auto-properties, and leaves the internal and protected hooks as empty bodies. Select
    /// only stores its two arguments in SelectionStart and SelectionLength. The text queries give
    /// fixed results for any input: LineCount is 1, GetCharacterIndexFromPoint is -1,
    /// GetRectFromCharacterIndex is Rect.Empty, and GetLineIndexFromCharacterIndex is 0.
    /// </summary>
    public class GcTextBox : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase
    {
        internal virtual void ApplyEditState(global::CellEditContext context) { }
        public int SelectionLength { get; set; }
        protected virtual void OnTextChanged(global::System.Windows.Controls.TextChangedEventArgs e) { }
        public static readonly global::System.Windows.Input.RoutedUICommand ApplyRecommendedValueCommand = new global::System.Windows.Input.RoutedUICommand("ApplyRecommendedValueCommand", "ApplyRecommendedValueCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public GcTextBox(object arg0 = default) { }
        public static readonly global::System.Windows.DependencyProperty AutoConvertProperty = global::System.Windows.DependencyProperty.RegisterAttached("AutoConvert", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty FormatProperty = global::System.Windows.DependencyProperty.RegisterAttached("Format", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty MaxLengthUnitProperty = global::System.Windows.DependencyProperty.RegisterAttached("MaxLengthUnit", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty MaxLengthProperty = global::System.Windows.DependencyProperty.RegisterAttached("MaxLength", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty MultilineProperty = global::System.Windows.DependencyProperty.RegisterAttached("Multiline", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty AcceptsCrLfProperty = global::System.Windows.DependencyProperty.RegisterAttached("AcceptsCrLf", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty AcceptsReturnProperty = global::System.Windows.DependencyProperty.RegisterAttached("AcceptsReturn", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty TextWrappingProperty = global::System.Windows.DependencyProperty.RegisterAttached("TextWrapping", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty WatermarkNullProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkNull", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty WatermarkNullForegroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkNullForeground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty RecommendedValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("RecommendedValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty ShowRecommendedValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("ShowRecommendedValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty ExitOnLastCharProperty = global::System.Windows.DependencyProperty.RegisterAttached("ExitOnLastChar", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public static readonly global::System.Windows.DependencyProperty AutoWordSelectionProperty = global::System.Windows.DependencyProperty.RegisterAttached("AutoWordSelection", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox));
        public string Format { get; set; }
        public static object AcceptsTabProperty { get; set; }
        public static object MaxLinesProperty { get; set; }
        public static object MinLinesProperty { get; set; }
        public static object InnerForegroundProperty { get; set; }
        internal virtual void ApplyEditContext(global::CellEditContext context) { }
        internal virtual void InitializeEditor() { }
        public int CaretIndex { get; set; }
        public int LineCount => 1;
        public global::System.Windows.TextAlignment TextAlignment { get; set; }
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        public int GetCharacterIndexFromPoint(global::System.Windows.Point point, bool snapToText) => -1;
        public global::System.Windows.Rect GetRectFromCharacterIndex(int charIndex, bool trailingEdge) => global::System.Windows.Rect.Empty;
        public int GetLineIndexFromCharacterIndex(int charIndex) => 0;
        public global::System.Windows.TextWrapping TextWrapping { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditorPart EditorPart { get; set; }
        public string WatermarkDisplayNull { get; set; }
        public string RecommendedValue { get; set; }
    }
}
