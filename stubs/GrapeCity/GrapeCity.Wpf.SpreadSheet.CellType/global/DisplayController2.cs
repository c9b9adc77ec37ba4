// Stand-in for DisplayController2 (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class DisplayController2 : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateTextDocument
{
    internal DisplayController2(global::MaskFieldsEditor arg0) { }
    public bool IsEmpty { get; set; }
    public void ResetValue() { }
    public void RefreshValue() { }
    public bool IsAlternateTextActive { get; set; }
    public void ShowWatermark() { }
    public void ShowDisplayText() { }
    public void ShowEmptyText() { }
    public void ShowFormattedText() { }
    public string DisplayText { get; set; }
    public bool IsDisplayActive { get; set; }
    public bool HasAlternate { get; set; }
    public void m_mh() { }
    public void m_mi() { }
    public bool p_mj { get; set; }
    void global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateTextDocument.ClearAlternateText() { }
    global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateText global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateTextDocument.AlternateTextSource { get => default!; }
    public DisplayController2() { }
}
