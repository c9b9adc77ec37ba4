// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.FlagEnumItem (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    public class FlagEnumItem
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public int Value { get; set; }
    }
}
