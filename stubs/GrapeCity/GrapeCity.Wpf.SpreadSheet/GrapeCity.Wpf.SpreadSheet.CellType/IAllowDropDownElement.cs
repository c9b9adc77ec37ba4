// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.IAllowDropDownElement (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): the editing control of a cell type (the editors of GrapeCity.Wpf.SpreadSheet.CellType) that can open a drop-down; declarations written from the callers in GrapeCity.Wpf.SpreadSheet and GrapeCity.Wpf.SpreadSheet.CellType.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public interface IAllowDropDownElement
    {
        bool IsDropDownOpened { get; }
        void ShowDropDown();
    }
}
