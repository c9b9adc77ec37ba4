/*
 * Specializes the literal segment into a sign marker that shows the positive literal, the negative
 * literal or nothing, depending on Sign. Assigning Literal picks the matching sign instead of
 * storing text, and the length limits span the shorter and longer of the two literals. Selection
 * positions are clamped to Length. SetText accepts only text starting with the literal for the
 * current sign. The sign and both literals are saved for undo and redo on top of the base state.
 */
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class SignedLiteralSegment : LiteralSegment
{
    private SignState _sign;
    private string _negativeLiteral = string.Empty;
    private string _positiveLiteral = string.Empty;

    /// <summary>
    /// Initializes a new instance of SignedLiteralSegment.
    /// </summary>
    public SignedLiteralSegment(string positivePattern, string negativePattern, SignState state)
    {
        if (positivePattern == null)
            throw new System.ArgumentNullException("positivePattern");
        if (negativePattern == null)
            throw new System.ArgumentNullException("negativePattern");
        _positiveLiteral = positivePattern;
        _negativeLiteral = negativePattern;
        _sign = state;
    }

    #region OverWrite some of LiteralSegment's Basic members

    public override int SelectionStart
    {
        get
        {
            // Clamped so a position stored while a longer literal was shown cannot exceed the
            // current one. Example: 2 while showing "(-" becomes 1 after switching to "+".
            return System.Math.Min(base.SelectionStart, Length);
        }
    }

    public override int SelectionEnd
    {
        get
        {
            return System.Math.Min(base.SelectionEnd, Length);
        }
    }
    #endregion

    #region New Members

    /// <summary>
    /// Gets or sets the literal text when there's a negative sign before the Spining Segment.
    /// </summary>
    public string NegativeLiteral
    {
        get
        {
            return _negativeLiteral;
        }
        set
        {
            // Null becomes empty, so Literal and the length properties never see null.
            _negativeLiteral = value == null ? string.Empty : value;
        }
    }

    /// <summary>
    /// Gets or sets the literal text when there's a posive sign before the Spining Segment.
    /// </summary>
    public string PositiveLiteral
    {
        get
        {
            return _positiveLiteral;
        }
        set
        {
            _positiveLiteral = value == null ? string.Empty : value;
        }
    }

    /// <summary>
    /// Gets or sets the Sign State of the SignedLiteralSegment.
    /// </summary>
    public SignState Sign
    {
        get
        {
            return _sign;
        }
        set
        {
            _sign = value;
        }
    }

    #endregion


    #region OverWrite some of the LiteralSegment's Members

    public override string Literal
    {
        get
        {
            // Any sign other than Positive or Negative shows no text, so CurrentLength is 0 and
            // Text is empty.
            switch (Sign)
            {
                case SignState.Positive:
                    return PositiveLiteral;
                case SignState.Negative:
                    return NegativeLiteral;
                default:
                    return string.Empty;
            }
        }
        set
        {
            // Maps the text to a sign instead of storing it: empty or null gives None, otherwise
            // the positive literal is checked before the negative. When both literals are equal,
            // Positive wins. Any other text throws.
            if (value == null || value.Length <= 0)
                _sign = SignState.None;
            else if (value == PositiveLiteral)
                _sign = SignState.Positive;
            else if (value == NegativeLiteral)
                Sign = SignState.Negative;
            else
                throw new System.ArgumentException("Invalid value");
        }
    }

    public override int MaximumLength
    {
        get
        {
            // Takes the longer of the two literals, so layout can fit either sign. Example: "" and
            // "-" give 1.
            if (PositiveLiteral.Length <= NegativeLiteral.Length)
                return NegativeLiteral.Length;
            return PositiveLiteral.Length;
        }
    }

    public override int MinimumLength
    {
        get
        {
            // Takes the shorter of the two literals. Example: "" and "-" give 0.
            if (PositiveLiteral.Length >= NegativeLiteral.Length)
                return NegativeLiteral.Length;
            return PositiveLiteral.Length;
        }
    }

    /// <summary>
    /// Stricter than the base SetText: text must start with the literal for the current sign, or it
    /// fails with text unchanged. There is no partial-prefix acceptance or HasInvalid. With sign
    /// None, the literal is empty, so any non-null text succeeds and nothing is consumed.
    /// </summary>
    public override OperationResult SetText(ref string text)
    {
        if (text == null)
            return OperationResult.Success;         

        if(text.StartsWith(Literal))
        {
            text = text.Substring(Literal.Length);
            return OperationResult.Success;
        }

        return OperationResult.Fail;
    }
    #endregion

    #region Save / Load Status (for Undo / Redo)

    /// <summary>
    /// Adds the sign and both literals to the literal snapshot, since Literal here is derived from
    /// them.
    /// </summary>
    protected class SignedLiteralSegmentState : LiteralSegmentState
    {
        public SignState Sign;
        public string PositivePattern;
        public string NegativePattern;

        /// <summary>
        /// Initializes a new instance of SignedLiteralSegmentState.
        /// </summary>
        public SignedLiteralSegmentState(SignedLiteralSegment segment)
            : base(segment)
        {
            Sign = segment._sign;
            PositivePattern = segment._positiveLiteral;
            NegativePattern = segment._negativeLiteral;
        }
    }

    public override object CreateState()
    {
        return new SignedLiteralSegmentState(this);
    }

    public override void RestoreState(object state)
    {
        // The base restore runs first; it sets the inherited literal field, which the overridden
        // Literal property does not read here.
        base.RestoreState(state);

        SignedLiteralSegmentState s = state as SignedLiteralSegmentState;

        if (s != null)
        {
            _sign = s.Sign;
            _positiveLiteral = s.PositivePattern;
            _negativeLiteral = s.NegativePattern;
        }
    }
    #endregion

    /// <summary>
    /// These two properties are not part of SignedLiteralSegmentState, so RestoreState leaves their
    /// values unchanged.
    /// </summary>
    public string p_agf { get; set; }
    public string p_agg { get; set; }
}
