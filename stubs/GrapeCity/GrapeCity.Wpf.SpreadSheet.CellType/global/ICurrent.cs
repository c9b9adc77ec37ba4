// Stand-in for ICurrent (interface), a type of the maker's input-control library that no part of 015 holds (compiled into 015's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface ICurrent
{
    global::ICalendar Calendar { get; }
    global::IAbbreviatedMonthGenitiveNames AbbreviatedMonthGenitiveNames { get; }
    string[] MonthNames { get; }
    string[] AbbreviatedMonthNames { get; }
}
