// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarDefaults (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
// The editors' calendar defaults; the global CalendarDefaults is the one the field hosts use (their Japanese calendar
// returns the era as a number, this one as an EraInfo).
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal static class CalendarDefaults
    {
        public static global::ICurrent Current { get; set; }
        public static global::IInstance Instance { get; set; }
        public static JapaneseCalendarDefaults JapaneseCalendar { get; set; }
        public static bool IsRangeDate(global::System.DateTime date, global::System.DateTime date2, global::System.DateTime date3) => default!;
        public static long Day(global::System.DateTime arg0) => default!;
        public static global::IEraCalendar EraCalendar { get; set; }
        public static global::IP_bkq p_bkq { get; set; }
        public static int MaxEraYearDigits { get; set; }
        public static int p_bkm { get; set; }
        public static DayNameSet DayNameInfo { get; set; }

        internal sealed class JapaneseCalendarDefaults
        {
            public global::System.DateTime MaxSupportedDateTime { get; set; }
            public global::System.DateTime MinSupportedDateTime { get; set; }
            public global::System.Collections.Generic.IEnumerable<global::EraInfo> Eras { get; set; }
            public global::EraInfo GetEra(global::System.DateTime date) => default!;
        }

        internal sealed class DayNameSet
        {
            public string[] AbbreviatedDayNames { get; set; }
            public string[] DayNames { get; set; }
        }
    }
}
