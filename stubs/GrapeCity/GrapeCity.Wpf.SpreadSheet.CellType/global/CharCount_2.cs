// Stand-in for CharCount (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class CharCount<T1, T2>
{
    public CharCount(char key, int count) { }
    public T1 Key { get; set; }
    public T2 Count { get; set; }
}
