// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.CellButtonVisibility (enum), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public enum CellButtonVisibility
    {
        AlwaysShow,
        NotShow,
        ShowInEditor,
    }
}
