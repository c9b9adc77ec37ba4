/*
 * A pattern that never consumes text: it throws with the stored message when any forbidden id
 * occurs at the given index, and returns 0 otherwise.
 */
using System;

internal class ForbiddenPattern : PatternBase
{
    private string[] _ids;
    private string _errorMessage;

    public ForbiddenPattern(string[] ids, string errorMessage)
    {
        if (ids == null)
        {
            _ids = new string[0];
        }
        else
        {
            // Copied so later changes to the caller's array leave this list unchanged.
            _ids = (string[])ids.Clone();
        }

        _errorMessage = errorMessage;
    }

    public int MatchLength(string text, int startOfIndex)
    {
        bool found = false;
        for (int i = 0; i < _ids.Length; i++)
        {
            // Null or empty ids, and ids that would run past the end of text, are skipped.
            if (_ids[i] != null &&
                _ids[i].Length != 0 &&
                startOfIndex + _ids[i].Length <= text.Length &&
                string.Compare(text, startOfIndex, _ids[i], 0, _ids[i].Length) == 0)
            {
                found = true;
                break;
            }
        }

        if (found)
        {
            throw new Exception(_errorMessage);
        }

        return 0;
    }
}
