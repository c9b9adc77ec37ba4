/*
 * Wraps any single character for width-insensitive matching. Current gives its full-width form,
 * and the nested enumerator yields exactly one alternate: the character with its width swapped.
 * Callers Reset the enumerator and call IsValid before each read of Separators, while the step
 * moves Start, Width, Done.
 */
using System;

internal class SimpleCharSet : CharSetBase
{
  private char _character;

  /// <summary>
  /// Unlike the letter and kana sets, this constructor rejects no character.
  /// </summary>
  public SimpleCharSet(char character)
  {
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
      if (CharClassifier.IsFullWidth(this._character))
        return this._character;
      return CharClassifier.ToFullWidth(this._character);
    }
  }

  public override ITokenizer CreateEnumerator()
  {
    return (ITokenizer) new SimpleCharSet.SimpleCharSetEnumerator(this);
  }

  private class SimpleCharSetEnumerator : ITokenizer
  {
    private SimpleCharSet _owner;
    private SimpleCharSet.SimpleCharSetEnumerator.SimpleStep _step;

    public SimpleCharSetEnumerator(SimpleCharSet owner)
    {
      if (owner == null)
        throw new ArgumentNullException(nameof (owner));
      this._owner = owner;
    }

    public char[] Separators
    {
      get
      {
        switch (this._step)
        {
          case SimpleCharSet.SimpleCharSetEnumerator.SimpleStep.Start:
          case SimpleCharSet.SimpleCharSetEnumerator.SimpleStep.Done:
            return (char[]) null;
          case SimpleCharSet.SimpleCharSetEnumerator.SimpleStep.Width:
            // Only the Width step yields a value. One full pass therefore returns one array,
            // holding the half-width form of a full-width character or the full-width form of any
            // other.
            return new char[1]{ CharClassifier.IsFullWidth(this._owner._character) ? CharClassifier.ToHalfWidth(this._owner._character) : CharClassifier.ToFullWidth(this._owner._character) };
          default:
            return (char[]) null;
        }
      }
    }

    public void Reset()
    {
      this._step = SimpleCharSet.SimpleCharSetEnumerator.SimpleStep.Start;
    }

    public bool IsValid()
    {
      // The first call moves to Width and returns true. The second reaches Done and returns false,
      // and the step stays there until Reset.
      this._step = (SimpleCharSet.SimpleCharSetEnumerator.SimpleStep) ((int) this._step + 1);
      if (this._step >= SimpleCharSet.SimpleCharSetEnumerator.SimpleStep.Done)
      {
        this._step = SimpleCharSet.SimpleCharSetEnumerator.SimpleStep.Done;
        return false;
      }
      return true;
    }

    private enum SimpleStep
    {
      Start,
      Width,
      Done,
    }
  }
}
