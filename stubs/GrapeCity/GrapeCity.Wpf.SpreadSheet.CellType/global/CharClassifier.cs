// Stand-in for CharClassifier (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class CharClassifier
{
    public static bool IsFullWidth(char character) => default!;
    public static char ToFullWidth(char character) => default!;
    public static char ConvertHtoF(char arg0) => default!;
    public static bool IsHalf(char arg0) => default!;
    public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CharacterCategory GetCharacterFormationTypes(char c) => default!;
    public static global::System.Array HanKanaCharacters { get; set; }
    public static bool IsAlphabet(char first) => default!;
    public static bool IsHiragana(char first) => default!;
    public static bool IsKatakana(char first) => default!;
    public static bool IsLowerCase(char character) => default!;
    public static char ToFullWidth(out bool combined, char[] characters) { combined = default!; return default!; }
    public static char ToHiragana(char arg0) => default!;
    public static bool IsSmallKana(char ch) => default!;
    public static char ToLargeKana(char ch) => default!;
    public static bool HasSmallForm(char character) => default!;
    public static char ToSmallKana(char character) => default!;
    public static char ToKatakana(char hiragana) => default!;
    public static char[] ToHalfWidthKana(char katakana) => default!;
    public static bool IsUpperKanaUnicode(char c) => default!;
    public static bool m_bmp(char ch) => default!;
    public static bool m_aom(char ch) => default!;
    public static bool m_aon(char ch) => default!;
    public static bool IsUnicodeDBCS(char c) => default!;
    public static bool IsUpperAlphabetUnicode(char c) => default!;
    public static bool IsLowerAlphabetUnicode(char c) => default!;
    public static bool IsUnicodeNumber(char c) => default!;
    public static char GetUnicodeSBCS(char c) => default!;
    public static bool IsKatakanaUnicode(char c) => default!;
    public static bool IsHiraganaUnicode(char c) => default!;
    public static char m_bna(char arg0) => default!;
    public static char ToHalfWidth(char character) => default!;
}
