/*
 * Models the one-character decimal separator that sits between a DigitFormatter's integer and
 * fraction segments. Whether the point shows depends on the owner's fraction limits and integer
 * value, with a local flag as fallback. Insert, paste and SetText take a leading separator
 * character off the text and pass the rest back through the ref parameter. Status follows the
 * integer segment. CreateState and RestoreState save and restore the separator character and the
 * local flag.
 */
using System;
using System.Threading;
using GrapeCity.Windows.Text;

internal sealed class DecimalSeparatorSegment : AbstractSegment
{
    private DigitFormatter _owner;
    private bool _decimalPointShown;
    /// <summary>
    /// Read from the current thread's culture when the segment is built. A later culture change has
    /// no effect unless the property is set explicitly.
    /// </summary>
    private char _decimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];

    public DecimalSeparatorSegment(DigitFormatter owner)
    {
        if (owner == null)
            throw new ArgumentNullException("owner");

        _owner = owner;
    }

    public DigitFormatter Owner
    {
        get
        {
            return _owner;
        }
    }

    public override int MinimumLength
    {
        get
        {
            return 0;
        }
    }

    public override int MaximumLength
    {
        get
        {
            return 1;
        }
    }

    public override int CurrentLength
    {
        get
        {
            return Text.Length;
        }
    }

    /// <summary>
    /// Reports Full whenever the integer part holds a value, even if the point itself is not
    /// displayed.
    /// </summary>
    public override SegmentStatus Status
    {
        get
        {
            return (Owner.IntegerPartSegment.Value.HasValue) ?
                SegmentStatus.Full :
                    SegmentStatus.Empty;
        }
    }

    public override string Text
    {
        get
        {
            // With prompt characters hidden the segment renders as empty, so CurrentLength is 0
            // even while DecimalPointShown is true.
            if (ShowPromptChar)
            {
                return DecimalPointShown ? DecimalSeparator.ToString() : string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    public char DecimalSeparator
    {
        get
        {
            return _decimalSeparator;
        }

        set
        {
            if (value != _decimalSeparator)
            {
                // Rejects the null character, and any value that fails the
                // DigitFormatter.ContainsOnly check against the digit and sign characters.
                if (value == 0 || !DigitFormatter.ContainsOnly("0123456789+-", value.ToString()))
                    throw new ArgumentException("DecimalSeparator is invalid.");

                _decimalSeparator = value;
                // Keeps the two separators distinct: a clash clears the integer segment's group
                // separator to '\0' instead of rejecting the new decimal separator.
                if (value == Owner.IntegerPartSegment.GroupSeparator)
                    Owner.IntegerPartSegment.GroupSeparator = '\0';
            }
        }
    }

    /// <summary>
    /// The stored flag is only a fallback. A fraction limit of zero forces the point hidden, and an
    /// integer value plus a required fraction digit forces it shown. Example: MaxDigits 2,
    /// MinDigits 1 and integer value 5 give true even when the flag is false.
    /// </summary>
    public bool DecimalPointShown
    {
        get
        {
            if (Owner.FractionPartSegment.MaxDigits <= 0)
                return false;

            if (Owner.IntegerPartSegment.Value.HasValue && Owner.FractionPartSegment.MinDigits > 0)
                return true;

            return _decimalPointShown;
        }

        set
        {
            _decimalPointShown = value;
        }
    }

    public override OperationResult Insert(ref string text)
    {
        return InsertSeparator(ref text, false);
    }

    public override OperationResult PasteText(ref string text)
    {
        OperationResult retVal = OperationResult.Success;
        // Removes first only when a range is selected. The results are OR-combined, so a flag from
        // either step is reported.
        if (SelectionStart != SelectionEnd)
            retVal |= Remove();

        retVal |= InsertSeparator(ref text, true);
        return retVal;
    }

    public override OperationResult Remove()
    {
        // The point is hidden only when no fraction digits remain after it. With "25" behind it,
        // it stays visible.
        if (string.IsNullOrEmpty(Owner.FractionPartSegment.Text))
            DecimalPointShown = false;
        SelectCore(0, 0);
        return OperationResult.Success;
    }

    public override void Clear()
    {
        DecimalPointShown = false;
        SelectCore(0, 0);
    }

    public override OperationResult SetText(ref string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            DecimalPointShown = false;
            SelectCore(0, 0);
            return OperationResult.Success;
        }
        else if (text.Length == 1 && text[0] == DecimalSeparator)
        {
            DecimalPointShown = true;
            text = string.Empty;
            SelectCore(0, 0);
            return OperationResult.Success;
        }

        return OperationResult.Fail;
    }

    /// <summary>
    /// Accepts only a leading separator: it sets the flag, strips that one character and leaves the
    /// rest in text for the next segment. Empty input succeeds and consumes nothing. Any other
    /// first character returns Fail and leaves text as it was.
    /// </summary>
    internal OperationResult InsertSeparator(ref string text, bool ignoreItself)
    {
        if (string.IsNullOrEmpty(text))
            return OperationResult.Success;

        if (text[0] == DecimalSeparator)
        {
            DecimalPointShown = true;
            text = text.Substring(1);
            SelectCore(0, 0);
            return OperationResult.Success;
        }

        return OperationResult.Fail;
    }

    public override object CreateState()
    {
        return new DecimalSeparatorState(this);
    }

    public override void RestoreState(object state)
    {
        // The base state is restored first. The separator is then written straight to the field,
        // bypassing the setter's validation and its group-separator clash check.
        base.RestoreState(state);
        if (state is DecimalSeparatorState saved)
        {
            _decimalSeparator = saved.DecimalSeparator;
            _decimalPointShown = saved.DecimalPointShown;
        }
    }

    /// <summary>
    /// Saves the raw flag, not the computed DecimalPointShown, so a restore brings back the user's
    /// choice and not the derived value.
    /// </summary>
    private class DecimalSeparatorState : AbstractSegment._a
    {
        public char DecimalSeparator;
        public bool DecimalPointShown;

        public DecimalSeparatorState(DecimalSeparatorSegment owner)
            : base(owner)
        {
            DecimalSeparator = owner._decimalSeparator;
            DecimalPointShown = owner._decimalPointShown;
        }
    }
}
