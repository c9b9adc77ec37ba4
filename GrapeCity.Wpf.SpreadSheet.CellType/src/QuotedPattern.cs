/*
 * Matches a span from a start delimiter to the first unescaped end delimiter, throwing
 * FormatException for malformed spans, and Unescape turns a matched span into its content. The
 * escape character protects the next character inside the span. The two flags decide whether
 * Unescape keeps the delimiters and whether it leaves escapes in place.
 */
using System;
using System.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class QuotedPattern : PatternBase, IPatternMatcher
{
    private char _escape;
    private char _startCharacter;
    private char _endCharacter;
    private bool _keepCharacter;
    /// <summary>
    /// When set, Unescape copies the inner text unchanged, escapes included.
    /// </summary>
    private bool _noNeedProcess;

    public QuotedPattern(char escape, char startCharacter, char endCharacter, bool isKeepCharacter) : this(escape, startCharacter, endCharacter, isKeepCharacter, false)
    {
    }

    public QuotedPattern(char escape, char startCharacter, char endCharacter, bool isKeepCharacter, bool noNeedProcess)
    {
        _escape = escape;
        _startCharacter = startCharacter;
        _endCharacter = endCharacter;
        _keepCharacter = isKeepCharacter;
        _noNeedProcess = noNeedProcess;
    }

    public int MatchLength(string text, int index)
    {
        if (text == null || index >= text.Length)
        {
            return 0;
        }

        if (text[index] != _startCharacter)
        {
            // An end delimiter without an opener throws instead of returning 0.
            if (text[index] == _endCharacter)
            {
                throw new FormatException(string.Format(SR.GetString("FormatException.CharacterNotMatch"), _endCharacter.ToString(), _startCharacter.ToString()));
            }

            return 0;
        }

        for (int i = index + 1; i < text.Length; i++)
        {
            // An escaped delimiter does not close the span; an escape as the last character
            // throws.
            if (text[i] == _escape)
            {
                i++;
                if (i >= text.Length)
                {
                    throw new FormatException(SR.GetString("FormatException.MustHaveCharacterAfterEscape"));
                }
            }
            else
            {
                // The end check comes before the start check, so equal delimiters work and the
                // second one closes the span. Example with '"' and escape '\': text "a\"b"c at
                // index 0 closes at 5 and gives 5 - 0 + 1 = 6.
                if (text[i] == _endCharacter)
                {
                    return i - index + 1;
                }
                else
                {
                    if (text[i] == _startCharacter)
                    {
                        // With differing delimiters, an unescaped start delimiter inside the span
                        // throws.
                        throw new FormatException(SR.GetString("FormatException.CharacterQuotationPattern"));
                    }
                }
            }
        }

        throw new FormatException(string.Format(SR.GetString("FormatException.CharacterNotMatch"), _endCharacter.ToString(), _startCharacter.ToString()));
    }

    /// <summary>
    /// The text must be a whole match from MatchLength, at least two characters long. The first and last
    /// characters are treated as the delimiters.
    /// </summary>
    public string Unescape(string text)
    {
        StringBuilder result = new StringBuilder();
        if (_keepCharacter)
        {
            result.Append(_startCharacter);
        }

        if (_noNeedProcess)
        {
            result.Append(text.Substring(1, text.Length - 2));
        }
        else
        {
            // Skips the delimiters; each escape is dropped and the character after it is kept, so
            // the span "a\"b" unescapes to a"b.
            for (int i = 1; i < text.Length - 1; i++)
            {
                if (text[i] == _escape)
                {
                    i++;
                }

                result.Append(text[i]);
            }
        }

        if (_keepCharacter)
        {
            result.Append(_endCharacter);
        }

        return result.ToString();
    }
}
