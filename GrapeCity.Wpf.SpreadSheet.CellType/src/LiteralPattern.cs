using System;

internal class LiteralPattern : PatternBase
{
    private string _text;

    /// <summary>
    /// An empty literal is rejected, so a return of 0 from MatchLength always means "no match" and never
    /// a zero-length match.
    /// </summary>
    public LiteralPattern(string text)
    {
        if (text == null || text.Length == 0)
        {
            throw new ArgumentException("text can not be null or empty");
        }

        this._text = text;
    }

    /// <summary>
    /// Returns the literal's length when the text at startOfIndex begins with it, and 0 otherwise.
    /// </summary>
    public int MatchLength(string text, int startOfIndex)
    {
        if (text == null)
        {
            return 0;
        }

        // When too few characters remain, the result is a plain miss rather than an exception.
        if (startOfIndex + this._text.Length > text.Length)
        {
            return 0;
        }

        if (string.Compare(text, startOfIndex, this._text, 0, this._text.Length) != 0)
        {
            return 0;
        }
        else
        {
            return this._text.Length;
        }
    }
}
