// Stand-in for OperationEventArgs (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class OperationEventArgs
{
    public global::OperationOptions? Options { get; set; }
    public global::GrapeCity.Windows.Text.OperationResult Result { get; set; }
    public global::OperationOptions? Action { get; set; }
    public bool UpdateCoerceValue { get; set; }
    public global::OperationOptions? p_ahv { get; set; }
    public global::GrapeCity.Windows.Text.OperationResult p_ahu { get; set; }
}
