/*
 * Holds a DigitFormatter's fraction digits as a string that is padded on the right to MinDigits
 * and capped by MaxDigits. MaxDigits also shrinks by the digits the integer segment uses, so both
 * parts together stay within DigitFormatter.MaxAllowedDigits. The digits are visible only while
 * the owner's decimal point shows, and inserting any digit turns the point on. Insert, paste and
 * SetText use ref text, consuming what fits and leaving the rest. SetDigitBounds reconciles the
 * stored digits when limits change, which can round the owner's value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal sealed class FractionSegment : AbstractSegment
{
    /// <summary>
    /// Result codes that InsertDigits returns for non-digit input and for a full segment.
    /// </summary>
    private const OperationResult InvalidInput = (OperationResult)(-2147483647);
    private const OperationResult NoRoomLeft = (OperationResult)(-2147483646);

    private DigitFormatter _owner;
    private int _minDigits;
    private int _maxDigits = DigitFormatter.MaxAllowedDigits;
    private string _digits = string.Empty;

    public FractionSegment(DigitFormatter owner)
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
            return int.MaxValue;
        }
    }

    public override int CurrentLength
    {
        get
        {
            return Text.Length;
        }
    }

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
            return (ShowPromptChar) ?
                Digits :
                    string.Empty;
        }
    }

    public int MinDigits
    {
        get
        {
            return _minDigits;
        }

        set
        {
            if (value != _minDigits)
            {
                if (value < 0 || value > MaxDigits)
                    throw new ArgumentOutOfRangeException("MinDigits",
                            SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument",
                                "MinDigits", value.ToString(), 0, MaxDigits));

                // Same check as in the integer segment, so the two minimums together never exceed
                // MaxAllowedDigits.
                if (value > DigitFormatter.MaxAllowedDigits - Owner.IntegerPartSegment.MinDigits)
                    throw new ArgumentOutOfRangeException("MinDigits",
                            SR.GetString("ArgumentOutOfRangeException.InvalidHighBoundArgument",
                                "MinDigits", value.ToString(), (DigitFormatter.MaxAllowedDigits - Owner.IntegerPartSegment.MinDigits)));

                SetDigitBounds(value, _maxDigits);
            }
        }
    }

    /// <summary>
    /// When the integer part holds "1234", at most MaxAllowedDigits minus 4 fraction digits are
    /// allowed, further limited by the stored cap. Without an integer value, the integer minimum is
    /// reserved instead.
    /// </summary>
    public int MaxDigits
    {
        get
        {
            if (Owner.IntegerPartSegment.Value != null)
                return Math.Min(DigitFormatter.MaxAllowedDigits - Owner.IntegerPartSegment.Digits.Length, _maxDigits);

            return Math.Min(DigitFormatter.MaxAllowedDigits - Owner.IntegerPartSegment.MinDigits, _maxDigits);
        }

        set
        {
            if (value != _maxDigits)
            {
                // Validates against the absolute MaxAllowedDigits. The room the integer part
                // leaves is applied only later, by the getter.
                if (value < MinDigits || value > DigitFormatter.MaxAllowedDigits)
                    throw new ArgumentOutOfRangeException("MaxDigits",
                            SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument",
                                "MaxDigits", value.ToString(), MinDigits, DigitFormatter.MaxAllowedDigits));

                SetDigitBounds(_minDigits, value);
            }
        }
    }

    internal int MaxDigitsCap
    {
        get
        {
            return _maxDigits;
        }
    }

    internal int MinDigitsFloor
    {
        get
        {
            return _minDigits;
        }
    }

    /// <summary>
    /// Returns empty while the point is hidden, though _digits keeps its content. Hiding and
    /// showing the point again brings the digits back.
    /// </summary>
    public string Digits
    {
        get
        {
            if (Owner.DecimalPoint.DecimalPointShown)
                return _digits;

            return string.Empty;
        }

        private set
        {
            if (value == null)
                value = string.Empty;

            // Padding on the right keeps the trailing zeros MinDigits requires. Example: "5" with
            // MinDigits 3 is stored as "500".
            _digits = value.PadRight(MinDigits, '0');
        }
    }

    /// <summary>
    /// Puts the culture's decimal separator in front, so "25" parses as 0.25. Empty digits fail to
    /// parse; the result is then 0 if the integer part has a value, otherwise null.
    /// </summary>
    public decimal? Value
    {
        get
        {
            decimal value;
            char[] d = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray();
            if (decimal.TryParse(d[0] + Digits, out value))
                return value;

            if (Owner.IntegerPartSegment.Value != null)
                return decimal.Zero;

            return null;
        }
    }

    /// <summary>
    /// Null and empty count as all digits. Only ASCII '0' to '9' pass, so other Unicode digits are
    /// rejected.
    /// </summary>
    private bool IsAllDigits(string text)
    {
        if (string.IsNullOrEmpty(text))
            return true;

        foreach (var c in text)
        {
            if (c < '0' || c > '9')
                return false;
        }

        return true;
    }

    public override OperationResult Insert(ref string text)
    {
        return InsertDigits(ref text, false);
    }

    public override OperationResult PasteText(ref string text)
    {
        // Remove returns Success without change on a collapsed selection, so calling it
        // unconditionally is harmless.
        OperationResult result = Remove();
        result |= InsertDigits(ref text, true);
        return result;
    }

    public override OperationResult Remove()
    {
        return RemoveSelected(false);
    }

    /// <summary>
    /// Selection offsets index Text directly, because fraction text contains no group separators.
    /// With ignoreItself the field is written raw and unpadded. Otherwise the setter pads: removing
    /// the first digit of "500" with MinDigits 3 gives "000".
    /// </summary>
    internal OperationResult RemoveSelected(bool ignoreItself)
    {
        if (SelectionStart == SelectionEnd)
            return OperationResult.Success;

        string text = Text;
        int start = Math.Min(SelectionStart, SelectionEnd);
        int length = Math.Abs(SelectionEnd - SelectionStart);

        string newDigits = text.Remove(start, length);
        if (ignoreItself)
            _digits = newDigits;
        else
            Digits = newDigits;

        SelectCore(start, start);

        return OperationResult.Success;
    }

    /// <summary>
    /// Passes the stored digits through the setter again so the current MinDigits padding is
    /// applied.
    /// </summary>
    internal void ReapplyDigits()
    {
        Digits = Digits;
    }

    public override void Clear()
    {
        // Empties the digits (padded to MinDigits) and clears the flag. The owner's limits can
        // still force the point to show.
        Digits = null;
        Owner.DecimalPoint.DecimalPointShown = false;
        SelectCore(0, 0);
    }

    /// <summary>
    /// Non-digit text fails and consumes nothing. Null becomes empty. Digits past MaxDigits are
    /// dropped, not passed on, and the caret moves to the start.
    /// </summary>
    public override OperationResult SetText(ref string text)
    {
        if (IsAllDigits(text) == false)
            return OperationResult.Fail;

        if (text == null)
            text = string.Empty;
        else if (text.Length > MaxDigits)
            text = text.Substring(0, MaxDigits);

        Digits = text;
        text = string.Empty;

        SelectCore(0, 0);

        return OperationResult.Success;
    }

    internal OperationResult InsertDigits(ref string text, bool ignoreItself)
    {
        if (string.IsNullOrEmpty(text))
            return OperationResult.Success;

        if (IsAllDigits(text) == false)
            return InvalidInput;

        var retVal = OperationResult.Success;
        int position = SelectionEnd;
        // Must come before reading Digits: the getter returns empty while the point is hidden, so
        // the insert and replace below would otherwise work on an empty string.
        Owner.DecimalPoint.DecimalPointShown = true;

        // Room is measured from the caret, not from the current length. Example: MaxDigits 3 and
        // caret 1 leave 2.
        int left = MaxDigits - position;
        // Overwrite case: a single typed digit at a collapsed caret over an existing digit
        // replaces that digit, so it gets one extra slot of room.
        bool replacing = Owner.IsCaretCollapsed && !ignoreItself && text.Length == 1 && position < Digits.Length;
        if (replacing)
            left = left + 1;
        if (left > 0)
        {
            string newText = text;
            // Digits that don't fit go back in text, and HasUnprocessedInput is set so the caller
            // can handle them.
            if (text.Length > left)
            {
                newText = text.Substring(0, left);
                retVal |= OperationResult.HasUnprocessedInput;
                text = text.Substring(left);
            }
            else
            {
                text = string.Empty;
            }
            if (replacing == true)
                Digits = Digits.Remove(position, 1).Insert(position, newText);
            else
                Digits = Digits.Insert(position, newText);
            // Inserting at the caret can push trailing digits past the limit, and those are cut
            // off. Example: pasting "9" at caret 0 into "123" with MaxDigits 3 gives "9123",
            // trimmed to "912".
            if (Digits.Length > MaxDigits)
                Digits = Digits.Substring(0, MaxDigits);

            position += newText.Length;
            SelectCore(position, position);
        }
        else
        {
            return NoRoomLeft;
        }

        return retVal;
    }

    /// <summary>
    /// The cap is stored first. If the current digits exceed it and the owner has a value, that
    /// value is rounded away from zero (1.235 to 2 places gives 1.24); otherwise the digits are
    /// truncated. Trailing zeros are then trimmed and padding to the new minimum is applied.
    /// </summary>
    public void SetDigitBounds(int minDigits, int maxDigits)
    {
        _maxDigits = maxDigits;
        if (Digits.Length > maxDigits)
        {
            if (Owner.Value != null)
                Owner.SetValue(decimal.Round(Owner.Value.GetValueOrDefault(), maxDigits, MidpointRounding.AwayFromZero), false);
            else
                Digits = Digits.Substring(0, maxDigits);
        }
        _minDigits = minDigits;
        _digits = Digits.TrimEnd('0').PadRight(MinDigits, '0');

        // A positive minimum with a value present forces the point on and returns early. Otherwise
        // the point is hidden once no digits remain.
        if (minDigits > 0)
        {
            if (Owner.Value != null)
            {
                Owner.DecimalPoint.DecimalPointShown = true;
                return;
            }
        }

        if (Digits.Length <= 0)
            Owner.DecimalPoint.DecimalPointShown = false;
    }

    public override object CreateState()
    {
        return new FractionSegmentState(this);
    }

    public override void RestoreState(object state)
    {
        // Fields are written directly, skipping the bounds checks and any rounding.
        base.RestoreState(state);
        if (state is FractionSegmentState saved)
        {
            _minDigits = saved._minDigits;
            _maxDigits = saved._maxDigits;
            _digits = saved.Digits3;
        }
    }

    private class FractionSegmentState : AbstractSegment._a
    {
        public int _minDigits;
        public int _maxDigits;
        public string Digits3;

        public FractionSegmentState(FractionSegment owner)
            : base(owner)
        {
            _minDigits = owner._minDigits;
            _maxDigits = owner._maxDigits;
            Digits3 = owner._digits;
        }
    }
}
