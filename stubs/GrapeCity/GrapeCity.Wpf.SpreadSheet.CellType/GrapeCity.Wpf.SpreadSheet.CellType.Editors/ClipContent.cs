// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ClipContent (enum): what the mask editor copies to the clipboard.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public enum ClipContent
    {
        IncludeLiterals,
        ExcludeLiterals,
        Value,
    }
}
