// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals (enum): when a fields editor shows its literal parts; the editor names the modes
// All, All_I, AllMask_I and None, the cell-type dialog names the same modes Always, PostDisplay and PreDisplay.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public enum ShowLiterals
    {
        All,
        All_I,
        AllMask_I,
        None,
        Always = All,
        PostDisplay = All_I,
        PreDisplay = AllMask_I,
    }
}
