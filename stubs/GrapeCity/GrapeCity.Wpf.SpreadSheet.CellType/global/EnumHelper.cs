// Stand-in for EnumHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class EnumHelper
{
    public static bool IsValidEnum(global::System.Type arg0, object value) => default!;
    public static bool IsEnumValid(global::System.Enum value, int intValue, int minValue, int maxValue) => default!;
    public static bool IsDefined(global::System.Type arg0, object value) => default!;
}
