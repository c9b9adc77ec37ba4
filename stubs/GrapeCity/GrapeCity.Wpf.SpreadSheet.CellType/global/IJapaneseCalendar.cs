// Stand-in for IJapaneseCalendar (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
internal interface IJapaneseCalendar
{
    global::System.DateTime MaxSupportedDateTime { get; }
    global::System.DateTime MinSupportedDateTime { get; }
    int GetMaxEra();
    int GetMinEra();
    int GetEra(global::System.DateTime currentDate);
    global::EraInfo GetEraInfo(int era);
    global::System.Collections.Generic.IEnumerable<global::EraInfo> Eras { get; }
    int ToGregorianYear(int value, int displayValue, bool arg2);
    int GetYear(global::System.DateTime currentDate);
    int GetMaxYearOfEra(int value);
    int GetMinYearOfEra(int value);
}
