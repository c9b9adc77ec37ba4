/*
 * Represents a fixed run of literal characters inside a mask, such as a separator between editable
 * segments. Its length is always the literal's length and it always reports itself full. Typing
 * only steps over characters that match the literal at the current position and hands the rest on
 * through the ref text parameter. SetText strips the literal from the front of incoming text, and
 * CreateState and RestoreState save and restore it for undo and redo.
 */
using System;
using System.Globalization;
using System.Linq;
using GrapeCity.Windows.Text;

internal class LiteralSegment : AbstractSegment
{
    string _literal = string.Empty;


    public LiteralSegment()
    {
        // Nothing here.
    }

    public LiteralSegment(string literalText)
    {
        _literal = literalText ?? string.Empty;
    }

    /// <summary>
    /// Gets or sets the literal text of the Literal Segment.
    /// </summary>
    public virtual string Literal
    {
        get
        {
            return _literal;
        }
        set
        {
            // Null or any character in NewLineFilter.NewLineChars is rejected with an
            // ArgumentException. Assigning the current value again does nothing, so m_hae is only
            // called for an actual change.
            if (value == null || value.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1)
                throw new ArgumentException(string.Format("The literal text cannot be null or contains new line ({0})", value));
            if (value != _literal)
            {
                _literal = value == null ? string.Empty : value;
                m_hae(0, 0);
            }
        }
    }

    #region Abstract Segment Overriden Methods

    public override int MinimumLength
    {
        get
        {
            return Literal.Length;
        }
    }

    public override int MaximumLength
    {
        get
        {
            return Literal.Length;
        }
    }

    public override int CurrentLength
    {
        get
        {
            return Literal.Length;
        }
    }

    public override bool IsOver
    {
        get
        {
            return true;
        }
    }

    public override SegmentStatus Status
    {
        get
        {
            return SegmentStatus.Full;
        }
    }

    public override string Text
    {
        get
        {
            // With prompts hidden, the literal is not shown, but its lengths still count the
            // literal's characters.
            if (ShowPromptChar)
            {
                return Literal;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Compares input with the literal from SelectionEnd onward, over whichever is shorter: the
    /// input or the rest of the literal. AutoConvert is the ignore-case flag. On a match, those
    /// characters are consumed and the remainder is handed back. Example: literal "-", SelectionEnd
    /// 0 and text "-5" consume "-" and leave "5". At the literal's end, the compared length is 0,
    /// so it succeeds and consumes nothing.
    /// </summary>
    public override OperationResult Insert(ref string text)
    {
        if (text != null && text.Length > 0)
        {
            int avaiableLength = Literal.Length - SelectionEnd < text.Length ? Literal.Length - SelectionEnd : text.Length;

            if (string.Compare(Literal, SelectionEnd, text, 0, avaiableLength, AutoConvert, CultureInfo.InvariantCulture) != 0)
            {
                return OperationResult.Fail;
            }
            m_hae(SelectionEnd + avaiableLength, SelectionEnd + avaiableLength);
            text = text.Substring(avaiableLength);
        }
        return OperationResult.Success;
    }

    public override OperationResult InsertAtSelection(ref string text)
    {
        int SelStart = SelectionStart <= SelectionEnd ? SelectionStart : SelectionEnd;
        m_hae(SelStart, SelStart);
        return Insert(ref text);
    }

    public override OperationResult Remove()
    {
        int selStart = SelectionStart <= SelectionEnd ? SelectionStart : SelectionEnd;
        m_hae(selStart, selStart);
        return OperationResult.Success;
    }

    public override void Clear()
    {
        m_hae(0, 0);
    }

    /// <summary>
    /// Removes a leading copy of the literal. Text that is itself the start of the literal is
    /// consumed entirely. Otherwise text is left untouched and HasInvalid is returned rather than
    /// Fail, so parsing can go on.
    /// </summary>
    public override OperationResult SetText(ref string text)
    {
        if (text == null)
        {
            return OperationResult.Success;
        }

        OperationResult result = OperationResult.Success;

        if (text.StartsWith(_literal))
        {
            text = text.Substring(_literal.Length);

        }
        else if (_literal.StartsWith(text))
        {
            // has lost prefix string "TEST" and user has input "T"
            text = string.Empty;

        }
        else
            result |= OperationResult.HasInvalid;

        return result;

    }
    #endregion

    #region Save / Load Status (for Undo / Redo)

    /// <summary>
    /// Adds the literal text to the base snapshot.
    /// </summary>
    protected class LiteralSegmentState : AbstractSegment._a
    {
        public string Literal;

        /// <summary>
        /// Initializes a new instance of LiteralSegmentState.
        /// </summary>
        public LiteralSegmentState(LiteralSegment segment)
            : base(segment)
        {
            Literal = segment._literal;
        }
    }

    public override object CreateState()
    {
        return new LiteralSegmentState(this);
    }

    public override void RestoreState(object state)
    {
        base.RestoreState(state);

        // Only the base part is restored when state is of another type.
        LiteralSegmentState s = state as LiteralSegmentState;

        if (s != null)
        {
            _literal = s.Literal;
        }
    }

    #endregion
}
