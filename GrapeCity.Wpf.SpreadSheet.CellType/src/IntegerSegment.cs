/*
 * Holds a DigitFormatter's integer digits and renders them with group separators and group sizes
 * taken from the culture. The digits keep no leading zeros beyond what MinDigits needs. A null
 * string means "no value", which differs from zero and drives the Status of this segment and its
 * siblings. MaxDigits shrinks by the fraction digits in use, so both parts share
 * DigitFormatter.MaxAllowedDigits. Caret offsets refer to the display text, so the editing methods
 * map between display offsets and digit indexes by stripping group separators.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal sealed class IntegerSegment : AbstractSegment
{
    /// <summary>
    /// Result codes that InsertDigits returns for non-digit input and for a full segment.
    /// </summary>
    private const OperationResult InvalidInput = (OperationResult)(-2147483647);
    private const OperationResult NoRoomLeft = (OperationResult)(-2147483646);

    private DigitFormatter _owner;
    private int _minDigits;
    /// <summary>
    /// Both values are read from the current thread's culture when the segment is built.
    /// </summary>
    private char _groupSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator[0];
    private int[] _groupSizes = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSizes;
    private int _maxDigits = DigitFormatter.MaxAllowedDigits;
    private string _digits = string.Empty;

    public IntegerSegment(DigitFormatter owner)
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
            return (Value.HasValue) ?
                SegmentStatus.Full :
                    SegmentStatus.Empty;
        }
    }

    public override string Text
    {
        get
        {
            return (ShowPromptChar) ?
                DigitFormatter.GroupDigits(Digits, GroupSizes, GroupSeparator) :
                    string.Empty;
        }
    }

    public char GroupSeparator
    {
        get
        {
            return _groupSeparator;
        }

        set
        {
            if (value != _groupSeparator)
            {
                // The new value is checked with DigitFormatter.ContainsOnly against the digits,
                // the signs and the current decimal separator.
                if (!DigitFormatter.ContainsOnly("0123456789+-" + Owner.DecimalPoint.DecimalSeparator, value.ToString()))
                    throw new ArgumentException("GroupSeparator is invalid.");

                _groupSeparator = value;
            }
        }
    }

    /// <summary>
    /// The getter returns a copy, so callers cannot change the stored array.
    /// </summary>
    public int[] GroupSizes
    {
        get
        {
            return (int[])_groupSizes.Clone();
        }

        set
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The input is copied before validation, so later changes to the caller's array don't
            // reach the segment. Every size must be 1 to 9, except that the last may be 0.
            // Example: {3,2,0} is accepted; {3,0,2} and {10} are rejected.
            var sizes = (int[])value.Clone();
            for (int i = 0; i < sizes.Length; i++)
            {
                if (sizes[i] < 1)
                {
                    if (i != sizes.Length - 1 || sizes[i] != 0)
                        throw new ArgumentException(SR.GetString("IntegerPartEntry.GroupSizes"));
                }

                if (sizes[i] > 9)
                    throw new ArgumentException(SR.GetString("IntegerPartEntry.GroupSizes"));
            }

            _groupSizes = sizes;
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

                // Integer and fraction minimums together may not exceed MaxAllowedDigits digits.
                if (value > DigitFormatter.MaxAllowedDigits - Owner.FractionPartSegment.MinDigits)
                    throw new ArgumentOutOfRangeException("MinDigits",
                            SR.GetString("ArgumentOutOfRangeException.InvalidHighBoundArgument",
                                "MinDigits", value.ToString(),
                                    (DigitFormatter.MaxAllowedDigits - Owner.FractionPartSegment.MinDigits)));

                SetDigitBounds(value, _maxDigits);
            }
        }
    }

    public int MaxDigits
    {
        get
        {
            // Mirrors the fraction segment: the room is reduced by the fraction digits in use when
            // the fraction has a value, otherwise by the fraction minimum.
            if (Owner.FractionPartSegment.Value != null)
                return Math.Min(DigitFormatter.MaxAllowedDigits - Owner.FractionPartSegment.Digits.Length, _maxDigits);

            return Math.Min(DigitFormatter.MaxAllowedDigits - Owner.FractionPartSegment.MinDigits, _maxDigits);
        }

        set
        {
            if (value != _maxDigits)
            {
                if (value < MinDigits || value > DigitFormatter.MaxAllowedDigits)
                    throw new ArgumentOutOfRangeException("MaxDigits",
                            SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument",
                                "MaxDigits", value.ToString(), MinDigits, DigitFormatter.MaxAllowedDigits));

                // Integer and fraction maximums together must reach at least DigitFormatter.m_agp.
                // The message reports the smallest value that would pass.
                if (value + Owner.FractionPartSegment.MaxDigits < DigitFormatter.m_agp)
                    throw new ArgumentOutOfRangeException("MaxDigits",
                            SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument",
                                "MaxDigits", value.ToString(),
                                    (DigitFormatter.m_agp - Owner.FractionPartSegment.MaxDigits)));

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
    /// The getter turns a null field into empty. To tell "no value" from zero, check Value or
    /// _digits instead.
    /// </summary>
    public string Digits
    {
        get
        {
            if (_digits == null)
                return string.Empty;

            return _digits;
        }

        private set
        {
            if (value == null)
            {
                _digits = null;
                return;
            }

            // Strips leading zeros, then pads to MinDigits, and keeps a single "0" for all-zero
            // input so it still counts as a value. Examples: "007" becomes "7", "000" becomes "0",
            // and "5" with MinDigits 3 becomes "005". Empty input stays empty but non-null.
            _digits = value.TrimStart('0').PadLeft(MinDigits, '0');
            if (_digits == string.Empty && value.Length > 0)
                _digits = "0";
        }
    }

    /// <summary>
    /// Empty but non-null digits fail to parse and yield zero. Only null yields no value.
    /// </summary>
    public decimal? Value
    {
        get
        {
            if (_digits == null)
                return null;

            decimal value;
            if (decimal.TryParse(Digits, out value))
                return value;

            return decimal.Zero;
        }
    }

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
        OperationResult result = Remove();
        result |= InsertDigits(ref text, true);
        return result;
    }

    public override OperationResult Remove()
    {
        return RemoveSelected(false);
    }

    public override void Clear()
    {
        // Null marks no value. SetText with empty text, by contrast, leaves a zero value.
        Digits = null;
        SelectCore(0, 0);
    }

    /// <summary>
    /// Unlike the fraction segment, too many digits fail the whole call instead of being truncated.
    /// On success the caret is placed at the end of the display text.
    /// </summary>
    public override OperationResult SetText(ref string text)
    {
        if (IsAllDigits(text) == false)
            return OperationResult.Fail;

        if (text != null && text.Length > MaxDigits)
            return OperationResult.Fail;

        Digits = text ?? string.Empty;
        text = string.Empty;

        int newPosition = Text.Length;
        SelectCore(newPosition, newPosition);

        return OperationResult.Success;
    }

    /// <summary>
    /// The selection spans display text, separators included. Stripping separators after the cut
    /// gives raw digits, and the caret keeps its distance from the end. Example: "1,234,567" with
    /// "234" selected gives "1567", shown as "1,567"; the tail ",567" has 4 characters, so the
    /// caret lands at 1.
    /// </summary>
    internal OperationResult RemoveSelected(bool ignoreItself)
    {
        if (SelectionStart == SelectionEnd)
            return OperationResult.Success;

        string text = Text;
        int start = Math.Min(SelectionStart, SelectionEnd);
        int length = Math.Abs(SelectionEnd - SelectionStart);

        string newDigits = text.Remove(start, length).Replace(GroupSeparator.ToString(), "");
        if (ignoreItself)
            _digits = newDigits;
        else
            Digits = newDigits;

        start = Text.Length - text.Substring(start + length).Length;
        SelectCore(start, start);

        return OperationResult.Success;
    }

    internal void ReapplyDigits()
    {
        Digits = Digits;
    }

    internal OperationResult InsertDigits(ref string text, bool ignoreItself)
    {
        if (string.IsNullOrEmpty(text))
            return OperationResult.Success;

        if (IsAllDigits(text) == false)
            return InvalidInput;

        var retVal = OperationResult.Success;
        string displayText = Text;
        int position = SelectionEnd;
        // Maps the display caret to a digit index by counting the non-separator characters before
        // it. Example: caret 3 in "1,234" counts "1,2", giving index 2.
        int index = displayText.Substring(0, position).Replace(GroupSeparator.ToString(), "").Length;
        // Counts digits after the caret plus significant digits before it, because leading zeros
        // before the caret get trimmed. Example: MaxDigits 5, digits "0012", index 2 gives 5 - 2 -
        // 0 = 3.
        int left = MaxDigits - Digits.Substring(index).Length - Digits.Substring(0, index).TrimStart('0').Length;
        // Overwrite case: one typed digit at a collapsed caret over an existing digit replaces it
        // and gets one extra slot of room.
        bool replacing = Owner.IsCaretCollapsed && !ignoreItself && text.Length == 1 && index < Digits.Length;
        if (replacing)
            left = left + 1;
        if (left > 0)
        {
            string newText = text;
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
            {
                var newDigits = Digits.Remove(index, 1).Insert(index, newText);
                Digits = newDigits;
                // Moves the caret over a separator at the caret, then past the new digit only when
                // the setter trimmed nothing, then over a following separator. Example: "1,234",
                // caret 1, typing 9 gives "1,934" with the caret at 3, after the 9.
                if (displayText[position] == GroupSeparator)
                    position++;
                if (newDigits.Length == Digits.Length)
                    position++;
                if (position < displayText.Length)
                {
                    if (displayText[position] == GroupSeparator)
                        position++;
                }

                SelectCore(position, position);
            }
            else
            {
                Digits = Digits.Insert(index, newText);
                // An insertion that leaves the display unchanged, such as a leading zero the
                // setter trims away, returns InvalidInput when the owner's collapsed caret is in
                // segment index 1.
                if (Text == displayText && Owner.SelectionStart == Owner.SelectionEnd)
                {
                    if (Owner.SelectionEnd.SegmentIndex == 1)
                        return InvalidInput;
                }
                // The caret keeps its display offset and is not advanced past the inserted digits
                // here.
                SelectCore(position, position);
            }
        }
        else
        {
            return NoRoomLeft;
        }

        return retVal;
    }

    public void SetDigitBounds(int minDigits, int maxDigits)
    {
        // The cap is stored first. If significant digits exceed it, the whole owner is cleared; if
        // only padding zeros exceed it, they are trimmed. Example: "123" with a new maximum of 2
        // clears the owner.
        _maxDigits = maxDigits;
        if (_digits != null)
        {
            if (Digits.TrimStart('0').Length > maxDigits)
                Owner.Clear();
            else if (Digits.Length > maxDigits)
                Digits = Digits.TrimStart('0');
        }
        _minDigits = minDigits;
        // The new minimum's padding is applied only when a value exists, so a null field stays
        // null.
        if (_digits != null)
            _digits = Digits.TrimStart('0').PadLeft(MinDigits, '0');
    }

    public override object CreateState()
    {
        return new IntegerSegmentState(this);
    }

    public override void RestoreState(object state)
    {
        // Fields are written directly, bypassing the separator and group-size validation and the
        // bounds checks.
        base.RestoreState(state);
        if (state is IntegerSegmentState saved)
        {
            _groupSeparator = saved.GroupSeparator;
            _groupSizes = saved.GroupSizes;
            _minDigits = saved._minDigits;
            _maxDigits = saved._maxDigits;
            _digits = saved.Digits2;
        }
    }

    /// <summary>
    /// Saves the raw fields. The group-sizes array is shared by reference with the segment as it
    /// was when the state was taken.
    /// </summary>
    private class IntegerSegmentState : AbstractSegment._a
    {
        public char GroupSeparator;
        public int[] GroupSizes;
        public int _minDigits;
        public int _maxDigits;
        public string Digits2;

        public IntegerSegmentState(IntegerSegment owner)
            : base(owner)
        {
            GroupSeparator = owner._groupSeparator;
            GroupSizes = owner._groupSizes;
            _minDigits = owner._minDigits;
            _maxDigits = owner._maxDigits;
            Digits2 = owner._digits;
        }
    }
}
