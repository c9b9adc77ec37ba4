/*
 * Pairs an undo state object with a display name; the state must be non-null, while the name may
 * be any string, including null.
 */
using System;

internal class StateItem : IUndoState
{
    private object _state;

    private string _text = string.Empty;

    public StateItem(object state, string name)
    {
        if (state == null)
        {
            throw new ArgumentNullException("state");
        }

        _state = state;
        _text = name;
    }

    public object State
    {
        get
        {
            return _state;
        }
    }

    public string Text
    {
        get
        {
            return _text;
        }
    }
}
