// Stand-in for IFractionPartSegment (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface IFractionPartSegment
{
    int MinDigits { get; }
    decimal? Value { get; }
    global::IDigits Digits { get; }
    int MaxDigits { get; }
    string Text { get; }
}
