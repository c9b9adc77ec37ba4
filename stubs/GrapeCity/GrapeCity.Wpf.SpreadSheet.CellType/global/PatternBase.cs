// Stand-in for PatternBase (class), a type of the maker's input-control library that no part of 015 holds (compiled into 015's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class PatternBase
{
    public int kffty(string text, int i) => default!;
}
