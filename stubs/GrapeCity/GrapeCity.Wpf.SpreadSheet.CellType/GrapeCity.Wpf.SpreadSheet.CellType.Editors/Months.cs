// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.Months (enum), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [System.Flags]
    public enum Months
    {
        All = 1,
        January = 1 << 1,
        February = 1 << 2,
        March = 1 << 3,
        April = 1 << 4,
        May = 1 << 5,
        June = 1 << 6,
        July = 1 << 7,
        August = 1 << 8,
        September = 1 << 9,
        October = 1 << 10,
        November = 1 << 11,
        December = 1 << 12,
    }
}
