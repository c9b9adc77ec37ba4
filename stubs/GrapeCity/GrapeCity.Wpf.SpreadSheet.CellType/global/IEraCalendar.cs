// Stand-in for IEraCalendar (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface IEraCalendar
{
    int GetYear(global::System.DateTime value);
}
