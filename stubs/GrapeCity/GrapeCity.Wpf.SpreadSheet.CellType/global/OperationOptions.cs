// Stand-in for OperationOptions (enum), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public enum OperationOptions
{
    CancelInput,
    Submit,
    None,
    Clear,
    Accept,
    Keep,
    AdjustToMinMax,
    Restore,
}
