// Stand-in for GrapeCity.Windows.Text.OperationResult (enum), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Text
{
    [System.Flags]
    public enum OperationResult
    {
        Success = 1,
        HasInvalid = 1 << 1,
        Fail = 1 << 2,
        HasUnprocessedInput = 1 << 3,
        LessThanLowerBound = 1 << 4,
        GreaterThanUpperBound = 1 << 5,
        None = 0,
    }
}
