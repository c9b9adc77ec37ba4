// Stand-in for CalendarDefaults (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class CalendarDefaults
{
    public static object GetDate(global::System.DateTime value) => default!;
    public static object FormatDate(global::System.DateTime value) => default!;
    public static global::System.Globalization.Calendar Calendar { get; set; }
    public static global::IGregorianCalendar GregorianCalendar { get; set; }
    internal static global::IJapaneseCalendar JapaneseCalendar { get; set; }
    public static double YearDigitCount { get; set; }
    public static global::ICurrent Current { get; set; }
}
