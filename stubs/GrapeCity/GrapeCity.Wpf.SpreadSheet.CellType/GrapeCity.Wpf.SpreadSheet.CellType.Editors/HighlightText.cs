// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText (enum): what an editor selects when it gets focus; the editors call selecting the
// focused field both Field and SelectField.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public enum HighlightText
    {
        None,
        Field,
        All,
        SelectField = Field,
    }
}
