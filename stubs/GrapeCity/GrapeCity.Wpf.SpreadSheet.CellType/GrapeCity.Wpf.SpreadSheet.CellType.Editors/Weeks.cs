// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.Weeks (enum), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [System.Flags]
    public enum Weeks
    {
        All = 1,
        LastWeek = 1 << 1,
        FirstWeek = 1 << 2,
        SecondWeek = 1 << 3,
        ThirdWeek = 1 << 4,
        FourthWeek = 1 << 5,
        FifthWeek = 1 << 6,
    }
}
