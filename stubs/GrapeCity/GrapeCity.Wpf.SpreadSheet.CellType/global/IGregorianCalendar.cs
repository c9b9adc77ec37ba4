// Stand-in for IGregorianCalendar (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface IGregorianCalendar
{
    int TwoDigitYearMax { get; }
    global::System.DateTime MaxSupportedDateTime { get; }
    global::System.DateTime MinSupportedDateTime { get; }
    int GetMaxYear(global::System.DateTime baseTime);
    int GetMinYear(global::System.DateTime baseTime);
    int ToFourDigitYear(int displayValue, int twoDigitYearMax);
}
