/*
 * Represents one letter and lists its other spellings for matching. Current gives the canonical
 * upper-case full-width form. The nested enumerator steps through the case-swapped, width-swapped
 * and both-swapped forms. It is a small state machine over AlphabetStep: callers Reset it, then
 * call IsValid to advance before each read of Separators, which computes the form for the current
 * step from the owner's stored character. The stored character itself is never yielded by the
 * enumerator, only its three alternates.
 */
using System;
using System.Globalization;

internal class AlphabetCharSet : CharSetBase
{
  private char _character;

  public AlphabetCharSet(char character)
  {
    // Rejects anything CharClassifier does not class as a letter, so every later case and width
    // conversion works on a letter.
    if (!CharClassifier.IsAlphabet(character))
      throw new ArgumentException(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("AlphabetConvertedCharSetEnumerator.AlphabetConvertedCharSet"));
    this._character = character;
  }

  public override char[] Characters
  {
    get
    {
      return new char[1]{ this._character };
    }
  }

  public override char Current
  {
    get
    {
      // Canonical form is upper case first, then full width. A half-width lower-case letter goes
      // through both conversions, while an upper-case full-width letter comes back unchanged.
      char ch = CharClassifier.IsLowerCase(this._character) ? char.ToUpper(this._character, CultureInfo.InvariantCulture) : this._character;
      if (CharClassifier.IsFullWidth(ch))
        return ch;
      return CharClassifier.ToFullWidth(ch);
    }
  }

  public override ITokenizer CreateEnumerator()
  {
    return (ITokenizer) new AlphabetCharSet.AlphabetCharSetEnumerator(this);
  }

  private class AlphabetCharSetEnumerator : ITokenizer
  {
    private AlphabetCharSet _owner;
    /// <summary>
    /// Defaults to Start (value 0), so a new enumerator behaves as if Reset had just been called.
    /// </summary>
    private AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep _step;

    public AlphabetCharSetEnumerator(AlphabetCharSet owner)
    {
      if (owner == null)
        throw new ArgumentNullException(nameof (owner));
      this._owner = owner;
    }

    public char[] Separators
    {
      get
      {
        // Start and Done yield null, so a read before the first IsValid or after the last returns
        // nothing.
        switch (this._step)
        {
          case AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.Start:
          case AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.Done:
            return (char[]) null;
          case AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.Case:
            return new char[1]{ CharClassifier.IsLowerCase(this._owner._character) ? char.ToUpper(this._owner._character, CultureInfo.InvariantCulture) : char.ToLower(this._owner._character, CultureInfo.InvariantCulture) };
          case AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.Width:
            return new char[1]{ CharClassifier.IsFullWidth(this._owner._character) ? CharClassifier.ToHalfWidth(this._owner._character) : CharClassifier.ToFullWidth(this._owner._character) };
          case AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.CaseAndWidth:
            // Case is swapped first, and width is then judged on the swapped character rather than
            // on the original.
            char ch = CharClassifier.IsLowerCase(this._owner._character) ? char.ToUpper(this._owner._character, CultureInfo.InvariantCulture) : char.ToLower(this._owner._character, CultureInfo.InvariantCulture);
            return new char[1]
            {
              CharClassifier.IsFullWidth(ch) ? CharClassifier.ToHalfWidth(ch) : CharClassifier.ToFullWidth(ch)
            };
          default:
            return (char[]) null;
        }
      }
    }

    public void Reset()
    {
      this._step = AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.Start;
    }

    public bool IsValid()
    {
      // Advances before testing. From Start, the first three calls reach Case, Width and
      // CaseAndWidth and return true. The fourth call reaches Done and returns false, and later
      // calls stay at Done.
      this._step = (AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep) ((int) this._step + 1);
      if (this._step >= AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.Done)
      {
        this._step = AlphabetCharSet.AlphabetCharSetEnumerator.AlphabetStep.Done;
        return false;
      }
      return true;
    }

    private enum AlphabetStep
    {
      Start,
      Case,
      Width,
      CaseAndWidth,
      Done,
    }
  }
}
