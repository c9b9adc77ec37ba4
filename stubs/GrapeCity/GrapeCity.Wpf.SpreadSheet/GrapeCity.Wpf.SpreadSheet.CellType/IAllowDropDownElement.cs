// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.IAllowDropDownElement (interface), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): the editing control of a cell type (015's editors) that can open a drop-down; declarations written from the callers in GrapeCity.Wpf.SpreadSheet and GrapeCity.Wpf.SpreadSheet.CellType.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public interface IAllowDropDownElement
    {
        bool IsDropDownOpened { get; }
        void ShowDropDown();
    }
}
