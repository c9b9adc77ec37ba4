/*
 * Represents one kana character, optionally followed by a mark, and lists its equivalent spellings
 * across hiragana, full-width katakana and half-width katakana. SetCharacters normalizes the
 * stored array, and Current derives a canonical large full-width hiragana. The nested enumerator
 * precomputes every variant once in its constructor, then hands them out in order. Callers Reset
 * the enumerator and call IsValid before each read of Separators.
 */
using System;
using System.Collections;

internal class KanaCharSet : CharSetBase
{
  private char[] _characters;

  public KanaCharSet(char character)
  {
    if (!CharClassifier.IsHiragana(character) && !CharClassifier.IsKatakana(character))
      throw new ArgumentException(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("KanaConvertedCharSetEnumerator.KanaConvertedCharSet"));
    this.SetCharacters(new char[1]{ character });
  }

  public KanaCharSet(char character, char mark)
  {
    if (!CharClassifier.IsHiragana(character) && !CharClassifier.IsKatakana(character))
      throw new ArgumentException(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("KanaConvertedCharSetEnumerator.KanaConvertedCharSet"));
    this.SetCharacters(new char[2]{ character, mark });
  }

  /// <summary>
  /// The mark is kept only when the first character is half-width katakana and CharClassifier
  /// reports that widening the pair combines them. In every other case, including a full-width or
  /// hiragana base, only the first character is stored and the mark is dropped. The converted
  /// character returned by ToFullWidth is discarded; only the combined flag is used.
  /// </summary>
  private void SetCharacters(char[] characters)
  {
    bool combined = false;
    if (characters.Length == 2 && CharClassifier.IsKatakana(characters[0]) && !CharClassifier.IsFullWidth(characters[0]))
      CharClassifier.ToFullWidth(out combined, characters);
    if (combined)
      this._characters = characters;
    else
      this._characters = new char[1]{ characters[0] };
  }

  public override char[] Characters
  {
    get
    {
      // Returns a copy so callers cannot change the stored characters that Current and the
      // enumerator read.
      return (char[]) this._characters.Clone();
    }
  }

  public override char Current
  {
    get
    {
      char ch;
      // A full-width base converts straight to hiragana. A half-width one is widened first,
      // together with any mark, so a combined pair becomes one character before the hiragana
      // conversion.
      if (CharClassifier.IsFullWidth(this._characters[0]))
      {
        ch = CharClassifier.ToHiragana(this._characters[0]);
      }
      else
      {
        bool combined;
        ch = CharClassifier.ToFullWidth(out combined, this._characters);
        ch = CharClassifier.ToHiragana(ch);
      }
      // Small kana are normalized to their large form, so small and large spellings share one
      // canonical character.
      if (CharClassifier.IsSmallKana(ch))
        return CharClassifier.ToLargeKana(ch);
      return ch;
    }
  }

  public override ITokenizer CreateEnumerator()
  {
    return (ITokenizer) new KanaCharSet.KanaCharSetEnumerator(this);
  }

  private class KanaCharSetEnumerator : ITokenizer
  {
    /// <summary>
    /// Built once in the constructor; each entry is one spelling, one or two characters long.
    /// </summary>
    private char[][] _variants;
    private int _index;

    /// <summary>
    /// Adds the character, then its large form if it is small, or its small form if one exists, so
    /// each call contributes one or two entries.
    /// </summary>
    private void AddHiraganaVariants(char character, ArrayList variants)
    {
      variants.Add((object) new char[1]{ character });
      if (CharClassifier.IsSmallKana(character))
      {
        variants.Add((object) new char[1]{ CharClassifier.ToLargeKana(character) });
      }
      else
      {
        if (!CharClassifier.HasSmallForm(character))
          return;
        variants.Add((object) new char[1]{ CharClassifier.ToSmallKana(character) });
      }
    }

    private void AddKatakanaVariants(char character, ArrayList variants)
    {
      variants.Add((object) new char[1]{ character });
      if (CharClassifier.IsSmallKana(character))
      {
        variants.Add((object) new char[1]{ CharClassifier.ToLargeKana(character) });
      }
      else
      {
        if (!CharClassifier.HasSmallForm(character))
          return;
        variants.Add((object) new char[1]{ CharClassifier.ToSmallKana(character) });
      }
    }

    private void AddHalfWidthVariants(char[] characters, ArrayList variants)
    {
      // Works on a copy so the owner's array is never modified. The second entry changes only the
      // first element and keeps any mark in place.
      char[] chArray = (char[]) characters.Clone();
      variants.Add(chArray.Clone());
      if (CharClassifier.IsSmallKana(chArray[0]))
      {
        chArray[0] = CharClassifier.ToLargeKana(chArray[0]);
        variants.Add((object) chArray);
      }
      else
      {
        if (!CharClassifier.HasSmallForm(chArray[0]))
          return;
        chArray[0] = CharClassifier.ToSmallKana(chArray[0]);
        variants.Add((object) chArray);
      }
    }

    public KanaCharSetEnumerator(KanaCharSet owner)
    {
      if (owner == null)
        throw new ArgumentNullException(nameof (owner));
      ArrayList variants = new ArrayList();
      // Entries start with the script of the stored character: hiragana, katakana, half-width for
      // a hiragana; katakana, half-width, hiragana for a full-width katakana; and half-width,
      // katakana, hiragana for a half-width katakana. This gives three to six entries in all.
      if (CharClassifier.IsHiragana(owner._characters[0]))
      {
        char hiragana = owner._characters[0];
        this.AddHiraganaVariants(hiragana, variants);
        char katakana = CharClassifier.ToKatakana(hiragana);
        this.AddKatakanaVariants(katakana, variants);
        this.AddHalfWidthVariants(CharClassifier.ToHalfWidthKana(katakana), variants);
      }
      else
      {
        char kana;
        if (CharClassifier.IsFullWidth(owner._characters[0]))
        {
          kana = owner._characters[0];
          this.AddKatakanaVariants(kana, variants);
          this.AddHalfWidthVariants(CharClassifier.ToHalfWidthKana(kana), variants);
          kana = CharClassifier.ToHiragana(kana);
          this.AddHiraganaVariants(kana, variants);
        }
        else
        {
          this.AddHalfWidthVariants(owner._characters, variants);
          bool combined;
          kana = CharClassifier.ToFullWidth(out combined, owner._characters);
          this.AddKatakanaVariants(kana, variants);
          // For one specific stored pair, tested by code point, a fixed two-character hiragana
          // spelling replaces the converted single hiragana and its small or large counterpart.
          if (owner._characters.Length == 2 && (int) owner._characters[0] == 65395 && (int) owner._characters[1] == 65438)
            variants.Add((object) new char[2]{ 'う', '゛' });
          else
            this.AddHiraganaVariants(CharClassifier.ToHiragana(kana), variants);
        }
      }
      this._variants = (char[][]) variants.ToArray(typeof (char[]));
      // Starts before the first entry, so Separators is null until IsValid is called.
      this._index = -1;
    }

    public char[] Separators
    {
      get
      {
        if (this._index >= 0 && this._index < this._variants.Length)
          return this._variants[this._index];
        return (char[]) null;
      }
    }

    public void Reset()
    {
      this._index = -1;
    }

    public bool IsValid()
    {
      // Returns false once the index passes the last entry; further calls keep incrementing and
      // keep returning false.
      ++this._index;
      return this._index < this._variants.Length;
    }
  }
}
