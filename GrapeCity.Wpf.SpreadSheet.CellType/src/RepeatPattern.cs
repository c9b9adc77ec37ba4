/*
 * Matches a literal repeated at least minimum and at most maximum times, consuming as many repeats
 * as fit.
 */
using System;

internal class RepeatPattern : PatternBase
{
    private string _text;
    private int _minimum;
    private int _maximum;

    public RepeatPattern(string text, int minimum, int maximum)
    {
        // minimum must be at least 1, so with non-empty text a result of 0 always means no match.
        if (text == null || text.Length == 0 || minimum > maximum || minimum < 1)
        {
            throw new ArgumentException("text can not be null, minimun can not larger than maximum, and minimum should larger than 1.");
        }

        this._text = text;
        _minimum = minimum;
        _maximum = maximum;
    }

    public int MatchLength(string text, int startOfIndex)
    {
        if (text == null)
        {
            return 0;
        }

        int offset = startOfIndex;

        for (int i = 0; i < _minimum; i++)
        {
            if (offset + this._text.Length > text.Length)
            {
                return 0;
            }

            if (string.Compare(text, offset, this._text, 0, this._text.Length) != 0)
            {
                return 0;
            }

            offset += this._text.Length;
        }

        // Extra repeats are optional and the first mismatch stops them. Example: "ab" with 2 and 3
        // gives 6 on "abababab" and 0 on "ab".
        for (int i = _minimum; i < _maximum; i++)
        {
            if (offset + this._text.Length > text.Length ||
                string.Compare(text, offset, this._text, 0, this._text.Length) != 0)
            {
                break;
            }

            offset += this._text.Length;
        }

        return offset - startOfIndex;
    }
}
