// Stand-in for CharBoxBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
// One box of a GcCharMask; its box kinds (editable, literal, separator shape) share these members.
#nullable disable
public class CharBoxBase : global::System.Windows.DependencyObject
{
    internal virtual void CloneProps(global::CharBoxBase target) { }
    internal virtual void ArrangeContent(global::System.Windows.Rect rect) { }
    internal virtual void OnIsEnabledChanged() { }
    internal virtual void OnHorizontalAlignmentChanged() { }
    internal virtual void OnVerticalAlignmentChanged() { }
    public bool IsEditable { get; set; }
    public string InputText { get; set; }
    public bool HasText { get; set; }
    public string Text { get; set; }
    public global::System.Windows.Rect Bounds { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcCharMask Owner { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcCharMask OwnerControl { get; set; }
    internal virtual global::CharBoxBase Clone() => default!;
    internal virtual global::System.Windows.FrameworkElement[] CreateChildElements() => default!;
    internal virtual global::System.Windows.Size GetAppropriateSize(global::System.Windows.Size availableSize) => default!;
    internal virtual void OnDisabledForegroundChanged() { }
    internal virtual void OnForegroundChanged() { }
    public void m_fiv(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharBoxMode normal) { }

    public double PreferredWidth { get; set; }
    public double PreferredHeight { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public global::System.Windows.Thickness Margin { get; set; }
    public global::System.Windows.Thickness Insets { get; set; }
    public global::System.Windows.Thickness ContentMargins { get; set; }
    public global::System.Windows.Rect PreferredBorders { get; set; }
    public global::System.Windows.Thickness BorderThickness { get; set; }
    public global::System.Windows.Media.Brush Foreground { get; set; }
    public global::System.Windows.Media.Brush Background { get; set; }
    public global::System.Windows.Media.Brush BorderBrush { get; set; }
    public global::System.Windows.HorizontalAlignment HorizontalAlignment { get; set; }
    public global::System.Windows.VerticalAlignment VerticalAlignment { get; set; }
    public global::System.Windows.Media.FontFamily FontFamily { get; set; }
    public double FontSize { get; set; }
    public global::System.Windows.FontStretch FontStretch { get; set; }
    public global::System.Windows.FontStyle FontStyle { get; set; }
    public global::System.Windows.FontWeight FontWeight { get; set; }
    internal double MinHeightFactor { get; set; }
    public double LogicWidth { get; set; }
    public double LogicHeight { get; set; }
    public global::System.Windows.Rect ContentBounds { get; set; }
    public bool IsEditing { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharBoxMode SeparatorFlag { get; set; }
    public global::System.Windows.FrameworkElement[] EditVisuals { get; set; }
    public global::System.Collections.Generic.IEnumerable<global::System.Windows.UIElement> Borders { get; set; }
    public global::System.Windows.Size MeasureCore(global::System.Windows.Size availableSize) => default!;
    public void ArrangeLayoutCore(global::System.Windows.Rect boxRect) { }
    public void OnAppearanceChanged() { }
}
