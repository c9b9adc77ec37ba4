// Stand-in for MaskDisplayHost (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class MaskDisplayHost
{
    internal MaskDisplayHost(global::MaskFieldsEditor maskEditor) { }
    public global::INull Null { get; set; }
    public global::IP_ayc p_ayc { get; set; }
}
