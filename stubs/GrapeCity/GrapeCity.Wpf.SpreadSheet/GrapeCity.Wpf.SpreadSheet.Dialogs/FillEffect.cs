// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.FillEffect (enum), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public enum FillEffect
    {
        Horizontal1,
        Horizontal2,
        Horizontal3,
        Vertical1,
        Vertical2,
        Vertical3,
        DiagonalUp1,
        DiagonalUp2,
        DiagonalUp3,
        DiagonalDown1,
        DiagonalDown2,
        DiagonalDown3,
        FromCenter,
        FromCorner1,
        FromCorner2,
        FromCorner3,
        FromCorner4,
    }
}
