// Stand-in for AlternateTextDisplay (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class AlternateTextDisplay
{
    public AlternateTextDisplay(object editor, global::DisplayController2 controller) { }
    public void StopDisplayingTime() { }
    public void Hide() { }
    public void UpdateText() { }
    public global::IDocument Document { get; set; }
    public void ClearDisplayAlternateTextVisibility() { }
    public global::ITextDocument TextDocument { get; set; }
    public void m_r() { }
    public global::IP_v p_v { get; set; }
    public global::IP_u p_u { get; set; }
}
