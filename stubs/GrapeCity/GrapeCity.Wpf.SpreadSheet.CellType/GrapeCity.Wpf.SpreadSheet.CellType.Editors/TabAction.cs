// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.TabAction (enum): whether Tab leaves the editor or moves between its fields.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public enum TabAction
    {
        Control,
        Field,
    }
}
