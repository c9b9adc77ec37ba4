// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharacterCategory (enum), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [System.Flags]
    public enum CharacterCategory
    {
        UserDictionary = 1,
        FullWidthKatakana = 1 << 1,
        FullWidthAlphaNumeric = 1 << 2,
        HiraganaNonProofOfContent = 1 << 3,
        HiraganaSmallLetter = 1 << 4,
        HiraganaProofOfContent = 1 << 5,
        KatakanaNonProofOfContent = 1 << 6,
        KatakanaSmallLetter = 1 << 7,
        KatakanaProofOfContent = 1 << 8,
    }
}
