// Stand-in for IIntegerPartSegment (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface IIntegerPartSegment : global::GrapeCity.Windows.Text.ISegment
{
    decimal? Value { get; }
    int MinDigits { get; }
    char GroupSeparator { get; set; }
    global::IDigits2 Digits { get; }
}
