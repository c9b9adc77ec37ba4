// Stand-in for CellEditContext (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
internal class CellEditContext
{
    public bool IsCanceled { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ExitKey ExitKey { get; set; }
}
