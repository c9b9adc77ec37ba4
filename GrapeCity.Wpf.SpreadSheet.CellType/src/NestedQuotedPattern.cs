/*
 * Matches a delimited span whose content may contain spans matched by the rules of a
 * PatternMatcher. Those spans are skipped whole, so delimiter characters inside them neither close
 * nor break the outer span. The escape character protects the next character. Malformed input
 * throws FormatException instead of returning 0.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class NestedQuotedPattern : PatternBase, IPatternMatcher
{
    private char _escape;
    private char _startCharacter;
    private char _endCharacter;
    private PatternMatcher _matcher;

    public NestedQuotedPattern(char escape, char startCharacter, char endCharacter, PatternMatcher iteratorProvider)
    {
        _escape = escape;
        _startCharacter = startCharacter;
        _endCharacter = endCharacter;
        this._matcher = iteratorProvider;
    }

    public int MatchLength(string text, int index)
    {
        if (text == null || index >= text.Length)
        {
            return 0;
        }

        // A closing delimiter with no opener is an error, not a non-match.
        if (text[index] != _startCharacter)
        {
            if (text[index] == _endCharacter)
            {
                throw new FormatException(string.Format(SR.GetString("FormatException.CharacterNotMatch"), _endCharacter.ToString(), _startCharacter.ToString()));
            }

            return 0;
        }

        for (int i = index + 1; i < text.Length; i++)
        {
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
                int j = 0;
                for (; j < this._matcher.Count; j++)
                {
                    // The first rule in matcher order that matches wins.
                    int length = this._matcher[j].Pattern.MatchLength(text, i);
                    if (length != 0)
                    {
                        // Minus one because the loop's i++ supplies the last step.
                        i += length - 1;
                        break;
                    }
                }

                if (j >= this._matcher.Count)
                {
                    if (text[i] == _endCharacter)
                    {
                        // Length includes both delimiters: with '[' and ']', text "a[b]c" at index
                        // 1 closes at i = 3 and gives 3 - 1 + 1 = 3.
                        return i - index + 1;
                    }
                    else
                    {
                        if (text[i] == _startCharacter)
                        {
                            throw new FormatException(SR.GetString("FormatException.CharacterQuotationPattern"));
                        }
                    }
                }
            }
        }

        // Reached when the text ends before a closing delimiter.
        throw new FormatException(string.Format(SR.GetString("FormatException.CharacterNotMatch"), _endCharacter.ToString(), _startCharacter.ToString()));
    }

    public string Unescape(string text)
    {
        // Drops only the first and last characters; escapes stay in place.
        return text.Substring(1, text.Length - 2);
    }
}
