/*
 * Implements an editable mask segment whose value must be one of a fixed list of items, each with
 * display text, an integer value and aliases. Typed characters go through Insert, which tries
 * alias prefix matches and then whole-text matches to choose an item. SetText takes the longest
 * leading item text, and SelectedIndex, SetValue and SetRange select or filter items by index or
 * value. The full list lives in _allItems and the range-filtered list in _items, which every
 * lookup searches; length and value limits are recomputed whenever either list changes. Insert,
 * SelectedIndex, Remove, Clear and SetText report the new value through ValueChangedCallback,
 * while SetValue does not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class ItemListSegment : AbstractSegment, INumericRange
{
    #region static fields

    /// <summary>
    /// Returned by Value, and so by GetItem, whenever no item is selected.
    /// </summary>
    public static readonly int NoValue = -1;
    public static readonly int InvalidValue = -2;

    #endregion

    /// <summary>
    /// Items that can currently be chosen: _allItems filtered by SetRange. Every match and lookup
    /// in this class searches this list, so items outside the range cannot be typed, parsed or
    /// selected.
    /// </summary>
    private List<SegmentItem> _items;
    /// <summary>
    /// Unfiltered list from the constructor or the Items setter. SetRange always filters from this
    /// list, so widening the range again brings back items a narrower range dropped.
    /// </summary>
    private List<SegmentItem> _allItems;

    /// <summary>
    /// A null value means the segment is empty; Status, CurrentLength, Text, Value and
    /// SelectedIndex are all derived from this field.
    /// </summary>
    private SegmentItem _selectedItem;

    int _minLength = 0;
    int _maxLength = int.MaxValue;

    private bool _isRequired = true;
    /// <summary>
    /// Only consulted while _isRequired is true; RequiresFullValue reports true for an optional
    /// segment whatever this holds.
    /// </summary>
    private bool _requiresFullValue;

    /// <summary>
    /// Characters typed so far that are matched against item aliases, kept across Insert calls so a
    /// multi-key alias can build up. It is cleared when a selection completes, when items or range
    /// change, and by Remove, Clear and SetText.
    /// </summary>
    private string _partialText = string.Empty;
    private int _minValue = 0;
    private int _maxValue = int.MaxValue;
    private Action<int> _valueChangedCallback;

    /// <summary>
    /// Throws ArgumentNullException for a null or empty array and ArgumentException for a null
    /// element. Example: items "AM"/0 and "PM"/1 give length limits 2..2 and value limits 0..1. If
    /// every text is empty, maxLength stays 0 and the maximum length becomes int.MaxValue.
    /// </summary>
    public ItemListSegment(SegmentItem[] items)
    {
        if (items == null || items.Length == 0)
            throw new ArgumentNullException("items");

        int maxLength = 0, minLength = int.MaxValue;
        int maxValue = int.MinValue, minValue = int.MaxValue;

        foreach (SegmentItem item in items)
        {
            if (item == null)
                throw new ArgumentException(SR.GetString("ArgumentException.CanNotAddNullItem"));

            if (item.Text.Length > maxLength)
                maxLength = item.Text.Length;

            if (item.Text.Length < minLength)
                minLength = item.Text.Length;

            if (item.Value > maxValue)
                maxValue = item.Value;

            if (item.Value < minValue)
                minValue = item.Value;
        }
        // Both fields refer to one list until SetRange assigns a filtered list to _items.
        _allItems = _items = new List<SegmentItem>(items);
        _maxLength = maxLength == 0 ? int.MaxValue : maxLength;
        _minLength = minLength == int.MaxValue ? 0 : minLength;
        _maxValue = maxValue == int.MinValue ? int.MaxValue : maxValue;
        _minValue = minValue == int.MaxValue ? 0 : minValue;
    }

    #region Public Properties
    /// <summary>
    /// Gets or sets the list of List Items that are contained in the List Segment.
    /// </summary>
    public SegmentItem[] Items
    {
        get
        {
            // Returns a new array, so changing it does not change the segment's list.
            return _items.ToArray();
        }
        set
        {
            if (value == null || value.Length == 0)
                throw new ArgumentNullException("value");
            int maxLength = 0, minLength = int.MaxValue;
            int maxValue = int.MinValue, minValue = int.MaxValue;

            foreach (SegmentItem item in value)
            {
                if (item == null)
                    throw new ArgumentException(SR.GetString("ArgumentException.CanNotAddNullItem"));

                if (item.Text.Length > maxLength)
                    maxLength = item.Text.Length;

                if (item.Text.Length < minLength)
                    minLength = item.Text.Length;

                if (item.Value > maxValue)
                    maxValue = item.Value;

                if (item.Value < minValue)
                    minValue = item.Value;
            }
            // Setting items also resets the value range to the new items' full span, not the range
            // last given to SetRange.
            _allItems = _items = new List<SegmentItem>(value);
            _maxLength = maxLength == 0 ? int.MaxValue : maxLength;
            _minLength = minLength == int.MaxValue ? 0 : minLength;
            _maxValue = maxValue == int.MinValue ? int.MaxValue : maxValue;
            _minValue = minValue == int.MaxValue ? 0 : minValue;
            // Partial alias input typed against the old items cannot carry over to the new ones.
            _partialText = string.Empty;
            // The selection is looked up again by value, so it survives when a new item has the
            // same value and becomes null otherwise.
            if (_selectedItem != null)
                _selectedItem = FindItem(_selectedItem.Value);
        }
    }

    /// <summary>
    /// Gets or sets the index of item that is in the Selection.
    /// </summary>
    public int SelectedIndex
    {
        // Index within the filtered _items list, or -1 when nothing is selected.
        get
        {
            if (_selectedItem != null)
                return _items.IndexOf(_selectedItem);
            else
                return -1;
        }
        set
        {
            SegmentItem newValue = null;

            // A negative or too-large index leaves newValue null, so it clears the selection
            // rather than throwing.
            if (value >= 0 && value < _items.Count)
                newValue = _items[value];

            // Compares instances, so reselecting the current item does nothing. On a change, the
            // smaller of SelectionEnd and Length is passed to m_hae and the callback fires.
            if (!object.ReferenceEquals(newValue, _selectedItem))
            {
                _selectedItem = newValue;
                int selEnd = Math.Min(SelectionEnd, Length);
                m_hae(selEnd, selEnd);
                OnValueChanged();
            }
        }
    }
    #endregion


    #region AbstractSegment Overridden Methods


    /// <summary>
    /// An optional segment reports 0, so leaving it empty still meets the minimum.
    /// </summary>
    public override int MinimumLength
    {
        get
        {
            if (IsRequired)
                return _minLength;
            return 0;
        }
    }



    /// <summary>
    /// The shortest item text regardless of IsRequired; MinimumLength drops to 0 for optional
    /// segments.
    /// </summary>
    public int MinimumLengthLimit
    {
        get
        {
            return _minLength;
        }
    }
    public override int MaximumLength
    {
        get
        {
            return _maxLength;
        }
    }

    public override int CurrentLength
    {
        get
        {
            if (_selectedItem != null)
                return _selectedItem.Text.Length;
            return 0;
        }
    }

    public override SegmentStatus Status
    {
        get
        {
            return _selectedItem != null ? SegmentStatus.Full : SegmentStatus.Empty;
        }
    }

    /// <summary>
    /// With RequiresFullValue, a selected item is not enough: pending alias characters in
    /// _partialText keep the segment open for more typing.
    /// </summary>
    public override bool IsOver
    {
        get
        {
            if (RequiresFullValue)
                return Status == SegmentStatus.Full && string.IsNullOrEmpty(_partialText);
            else
                return Status == SegmentStatus.Full;

        }
    }


    public override string Text
    {
        get
        {
            // Example: required, prompts shown, no selection and a shortest item text of 2 with
            // PromptChar '_' gives "__". An optional segment shows nothing instead, because
            // MinimumLength would be 0 anyway.
            if (ShowPromptChar && IsRequired)
            {
                if (_selectedItem != null)
                    return _selectedItem.Text;
                else
                    return new string(PromptChar, MinimumLength);
            }
            else
            {
                if (_selectedItem != null)
                    return _selectedItem.Text;
                else
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Gets or sets whether the segment requires a value. Default is True.
    /// </summary>
    public bool IsRequired
    {
        get
        {
            return _isRequired;
        }
        set
        {
            if (_isRequired != value)
            {
                _isRequired = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets whether the segment is complete only when no partial input is pending.
    /// Always true when the segment is not required. Default is False.
    /// </summary>
    public bool RequiresFullValue
    {
        // An optional segment always reports true, so for it IsOver ignores _partialText and
        // DefaultSelection is Length.
        get
        {
            if (IsRequired)
                return _requiresFullValue;
            else
                return true;
        }
        set
        {
            _requiresFullValue = value;
        }
    }

    public override int DefaultSelection
    {
        get
        {
            // When a full value is required, the default position is the end of the segment's
            // text.
            if (RequiresFullValue)
                return Length;
            return base.DefaultSelection;
        }
    }

    /// <summary>
    /// Fixed at true, and the setter ignores assignments. The value is passed as the ignore-case
    /// flag in alias comparisons and turns on the character-set comparison in MatchStep.
    /// </summary>
    public override bool AutoConvert
    {
        get
        {
            return true;
        }
        set
        {
            // Do nothing.
        }
    }

    /// <summary>
    /// Consumes characters from text one at a time and tries four matches in turn: the accumulated
    /// alias prefix, this character alone as an alias prefix, the text before pos plus this
    /// character as a whole item text, and this character alone as a whole item text. A character
    /// that fits none is dropped and reported as HasInvalid. It stops at the first unambiguous
    /// match; unconsumed characters are handed back through text for the caller to pass on.
    /// </summary>
    public override OperationResult Insert(ref string text)
    {
        int pos = SelectionEnd;
        // Nothing is consumed when the input is empty, or when the position is at or past the end
        // and the segment is already complete.
        if (string.IsNullOrEmpty(text) || pos >= Length && IsOver)
            return OperationResult.Success;
        // Number of characters after the insertion point; used below to keep the position in range
        // when the item text gets shorter.
        int originalLength = Text.Length - pos;
        bool success = false, contains_invalid = false;
        bool completed = false, skipTypedText = false;
        string rest = text;
        while (rest.Length > 0)
        {
            char input = rest[0];
            rest = rest.Remove(0, 1);
            int count;
            int index;
            SegmentItem item;
            SegmentItem sampleItem;

            // First try extending the pending alias characters. If that matches nothing, control
            // falls through and the character starts a new alias on its own.
            if (_partialText.Length > 0)
            {
                _partialText += input;
                if (FindPrefixMatches(_partialText, out count, out item, out index, out sampleItem))
                {
                    success = true;
                    // count is the number of items with an alias equal to the text, and index the
                    // number of items with a longer alias starting with it. An exact match with no
                    // longer candidates completes the item; one candidate alone completes that
                    // item. Otherwise typing continues, keeping any exact item as the provisional
                    // selection.
                    if (count > 0)
                    {
                        _selectedItem = item;
                        if (index == 0)
                        {
                            completed = true;
                            break;
                        }
                        continue;
                    }
                    else if (index == 1)
                    {
                        _selectedItem = sampleItem;
                        completed = true;
                        break;
                    }
                    continue;
                }
            }

            // Example with aliases Jun/June for one item and Jul for another: "J" and then "JU"
            // match two candidates and wait. "JUL" is exact for July, and June has no alias
            // beginning with it, so July completes.
            _partialText = input.ToString();
            if (FindPrefixMatches(_partialText, out count, out item, out index, out sampleItem))
            {
                success = true;
                if (count > 0)
                {
                    _selectedItem = item;
                    if (index == 0)
                    {
                        completed = true;
                        break;
                    }
                    continue;
                }
                else if (index == 1)
                {
                    _selectedItem = sampleItem;
                    completed = true;
                    break;
                }
                continue;
            }

            // Alias matching failed, so partial input is dropped and item display texts are tried.
            // The current text up to pos, with prompt characters trimmed, is joined with the new
            // character.
            _partialText = string.Empty;
            if (pos > Text.Length)
                pos = Text.Length;
            string sourceText = Text.Substring(0, pos).Trim(PromptChar);
            if (sourceText.Length > 0 && FindWholeMatches(sourceText + input, out count, out item, out index, out sampleItem))
            {
                success = true;
                // On a whole-text match, the position moves past the character just typed.
                pos++;
                if (count > 0)
                {
                    _selectedItem = item;
                    if (index == 0)
                    {
                        completed = true;
                        skipTypedText = true;
                        break;
                    }
                    continue;
                }
                else if (index > 0)
                {
                    _selectedItem = sampleItem;
                    if (index == 1)
                    {
                        completed = true;
                        skipTypedText = true;
                        break;
                    }
                }
                continue;
            }

            // Finally the character alone is tried as the start of an item text, with the position
            // reset to 0. Example, with items "1","10","11","12" and no aliases: "1" matches "1"
            // exactly but three longer items, so "1" is selected and pos becomes 1. Then "2" is
            // tried as "1"+"2", matches only "12", and completes.
            pos = 0;
            if (FindWholeMatches(input.ToString(), out count, out item, out index, out sampleItem))
            {
                success = true;
                pos = 1;
                if (count > 0)
                {
                    _selectedItem = item;
                    if (index == 0)
                    {
                        completed = true;
                        skipTypedText = true;
                        break;
                    }
                    continue;
                }
                if (index > 0)
                {
                    _selectedItem = sampleItem;
                    if (index == 1)
                    {
                        completed = true;
                        skipTypedText = true;
                        break;
                    }
                }
                continue;
            }
            // The character is skipped but the loop goes on, so one bad character does not discard
            // later good ones.
            contains_invalid = true;
        }

        if (completed)
        {
            // After a whole-text completion, remaining input characters that repeat the item's
            // text from pos onward (ignoring case) are consumed. Typing over text the segment
            // already shows therefore does not spill into the next segment.
            if (skipTypedText)
            {
                string currentText = Text;
                for (int i = pos; i < currentText.Length && rest.Length > 0; i++)
                {
                    if (string.Compare(currentText, i, rest[0].ToString(), 0, 1, true, CultureInfo.InvariantCulture) == 0)
                        rest = rest.Remove(0, 1);
                }
            }
            m_hae(Text.Length, Text.Length);
            // Leftover characters go back to the caller through the ref parameter.
            text = rest;
            _partialText = string.Empty;
            OnValueChanged();
            if (!contains_invalid)
                return OperationResult.Success;
            return OperationResult.HasInvalid;
        }

        // No character matched anything: nothing was selected, and text keeps its original value.
        if (!success)
            return OperationResult.Fail;
        // If the item changed to a shorter text, pos is moved back so the same number of
        // characters stays after it. Example: text length 4, originalLength 1, pos 6 gives 3;
        // negative results are floored at 0.
        if (pos > Text.Length)
        {
            pos = Text.Length - originalLength;
            if (pos < 0)
                pos = 0;
        }

        m_hae(pos, pos);
        text = rest;
        OnValueChanged();
        if (!contains_invalid)
            return OperationResult.Success;
        return OperationResult.HasInvalid;
    }

    /// <summary>
    /// Empty or null input acts as a delete. Otherwise the start of the range (whichever end is
    /// lower) is passed to m_hae before inserting.
    /// </summary>
    public override OperationResult InsertAtSelection(ref string text)
    {
        if (text == null || text.Length <= 0)
            return Remove();
        int selStart = SelectionStart <= SelectionEnd ? SelectionStart : SelectionEnd;
        m_hae(selStart, selStart);
        return Insert(ref text);
    }

    /// <summary>
    /// Only a non-empty range clears the item; with start equal to end nothing changes and no
    /// callback fires.
    /// </summary>
    public override OperationResult Remove()
    {
        if (SelectionStart != SelectionEnd)
        {
            _partialText = string.Empty;
            _selectedItem = null;
            m_hae(DefaultSelection, DefaultSelection);
            OnValueChanged();
        }
        return OperationResult.Success;
    }

    public override void Clear()
    {
        _partialText = string.Empty;
        _selectedItem = null;
        m_hae(0, 0);
        OnValueChanged();
    }

    /// <summary>
    /// Takes the longest leading part of text, no longer than MaximumLength and no shorter than
    /// MinimumLength, that equals an item text exactly (case-sensitive). That part is removed from
    /// text. A text shorter than MinimumLength fails at once.
    /// </summary>
    public override OperationResult SetText(ref string text)
    {
        if (text == null || text.Length < MinimumLength)
            return OperationResult.Fail;
        _selectedItem = null;
        // Example: items "1" and "12", MaximumLength 2, text "123": "12" is tried first and
        // matches, leaving "3". When MinimumLength is 0, the last try is the empty string, which
        // FindItem always rejects.
        for (int i = text.Length > MaximumLength ? MaximumLength : text.Length; i >= MinimumLength; i--)
        {
            string testText = text.Substring(0, i);
            SegmentItem item = FindItem(testText);
            if (item != null)
            {
                _selectedItem = item;
                text = text.Remove(0, i);
                break;
            }
        }

        if (_selectedItem == null)
        {
            // With no item matched, a run of MinimumLength prompt or blank characters is accepted
            // and clears the segment. For an optional segment that run is empty, so any unmatched
            // text succeeds here and nothing is consumed.
            if (text.StartsWith(new string(PromptChar, MinimumLength))
                    || text.StartsWith(new string(MaskedSegment.BlankChar, MinimumLength)))
            {
                text = text.Remove(0, MinimumLength);
                Clear();
                return OperationResult.Success;
            }
            else
            {
                return OperationResult.Fail;
            }
        }
        _partialText = string.Empty;

        m_hae(Text.Length, Text.Length);

        OnValueChanged();

        return OperationResult.Success;
    }

    /// <summary>
    /// Scans aliases only: count is the number of items with an alias equal to text, and item is
    /// the first of them. index is the number of items with a longer alias starting with text, and
    /// sampleItem is the first of them.
    /// </summary>
    private bool FindPrefixMatches(string text, out int count, out SegmentItem item, out int index, out SegmentItem sampleItem)
    {
        index = 0;
        count = 0;
        item = null;
        sampleItem = null;
        foreach (SegmentItem selectionItem in _items)
        {
            int result = selectionItem.MatchPrefix(text, AutoConvert);
            if (result > 0)
            {
                if (index == 0)
                    sampleItem = selectionItem;
                index++;
            }
            else if (result == 0)
            {
                if (count == 0)
                    item = selectionItem;
                count++;
            }
        }
        return index > 0 || count > 0;
    }

    /// <summary>
    /// Same tally as FindPrefixMatches, but against each item's display text: count is the exact
    /// matches and index the items whose text text is a proper prefix of.
    /// </summary>
    private bool FindWholeMatches(string text, out int count, out SegmentItem item, out int index, out SegmentItem sampleItem)
    {
        index = 0;
        count = 0;
        item = null;
        sampleItem = null;
        foreach (SegmentItem selectionItem in _items)
        {
            int result = selectionItem.MatchWhole(text, AutoConvert);
            if (result > 0)
            {
                if (index == 0)
                    sampleItem = selectionItem;
                index++;
            }
            else if (result == 0)
            {
                if (count == 0)
                    item = selectionItem;
                count++;
            }
        }
        return index > 0 || count > 0;
    }

    /// <summary>
    /// Returns the first item whose display text equals text character for character, with no
    /// character-set conversion; null for null or empty text.
    /// </summary>
    public SegmentItem FindItem(string text)
    {
        if (text == null || text.Length <= 0)
            return null;
        foreach (SegmentItem item in _items)
        {
            int result = item.MatchWhole(text, false);
            if (result == 0)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Returns the first item in the filtered list with this value, so a value outside the current
    /// range finds nothing.
    /// </summary>
    public SegmentItem FindItem(int value)
    {
        foreach (SegmentItem item in _items)
        {
            if (item.Value == value)
                return item;
        }
        return null;
    }

    #endregion

    #region Save / Load Status (for Undo / Redo)

    #region Structs

    /// <summary>
    /// Snapshot of every field this class adds, for undo and redo.
    /// </summary>
    protected class ItemListSegmentState : AbstractSegment._a
    {
        public string PartialText;


        /// <summary>
        /// These hold list references, but the Items setter and SetRange put new lists in place
        /// rather than changing existing ones, so a stored reference keeps the lists as they were.
        /// </summary>
        public List<SegmentItem> _allItems;
        public SegmentItem SelectedItem;
        public List<SegmentItem> Items2;

        public int MaxLength;
        public int MinLength;
        public int _maxValue;
        public int _minValue;

        public bool IsRequired;
        public bool RequiresFullValue;

        public ItemListSegmentState(ItemListSegment segment)
            : base(segment)
        {
            PartialText = segment._partialText;
            _allItems = segment._allItems;
            Items2 = segment._items;
            SelectedItem = segment._selectedItem;
            MaxLength = segment._maxLength;
            MinLength = segment._minLength;
            _maxValue = segment._maxValue;
            _minValue = segment._minValue;
            IsRequired = segment._isRequired;
            RequiresFullValue = segment._requiresFullValue;
        }
    }

    #endregion

    public override object CreateState()
    {
        return new ItemListSegmentState(this);
    }

    public override void RestoreState(object state)
    {
        // The base state is restored first; if state is not an ItemListSegmentState, only the base
        // part is restored.
        base.RestoreState(state);

        ItemListSegmentState s = state as ItemListSegmentState;

        if (s != null)
        {
            _partialText = s.PartialText;
            _allItems = s._allItems;
            _items = s.Items2;
            _selectedItem = s.SelectedItem;
            _maxLength = s.MaxLength;
            _minLength = s.MinLength;
            _maxValue = s._maxValue;
            _minValue = s._minValue;
            _isRequired = s.IsRequired;
            _requiresFullValue = s.RequiresFullValue;
        }
    }

    #endregion

    #region ListItem

    /// <summary>
    /// One choice in the list: display text, integer value and alternative spellings. Prefix
    /// matching uses only the aliases and whole matching uses only the text, so an item with no
    /// aliases is never found by alias prefix.
    /// </summary>
    public class SegmentItem : ICloneable
    {
        private int _value;
        private string _text;
        private string[] _aliases;
        public SegmentItem(string text, int value, string[] aliases)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            this._text = text;
            this._value = value;
            // A null alias list becomes an empty array, so the matching loops need no null check.
            _aliases = aliases == null ? new string[0] : aliases;
        }
        public int Value { get { return this._value; } }

        public string Text { get { return this._text; } }

        public string[] Aliases { get { return _aliases; } }

        /// <summary>
        /// Returns 0 as soon as an alias equals text, the number of longer aliases starting with
        /// text otherwise, or -1. autoConvert is used as the ignore-case flag. Example with aliases
        /// Jan/January: "ja" gives 2, "jan" gives 0, and "x" gives -1.
        /// </summary>
        public virtual int MatchPrefix(string text, bool autoConvert)
        {
            int matchCount = 0;
            foreach (string item in _aliases)
            {
                if (item.Length > text.Length)
                {
                    if (string.Compare(item, 0, text, 0, text.Length, autoConvert, CultureInfo.InvariantCulture) == 0)
                        matchCount++;
                }
                else
                {
                    if (item.Length == text.Length && string.Compare(item, 0, text, 0, text.Length, autoConvert, CultureInfo.InvariantCulture) == 0)
                        return 0;
                }
            }

            if (matchCount != 0)
                return matchCount;
            return -1;
        }

        /// <summary>
        /// Walks text and the item text together with MatchStep. It returns 0 when both are used
        /// up, 1 when text ran out first (a proper prefix), and -1 otherwise. Example with "June":
        /// "Ju" gives 1, "June" gives 0, "Jx" and "Junes" give -1.
        /// </summary>
        public virtual int MatchWhole(string text, bool autoConvert)
        {
            if (text.Length > this._text.Length)
                return -1;

            int start1, start2;
            start1 = 0;
            start2 = 0;

            while (MatchStep(this._text, ref start1, text, ref start2, autoConvert))
            {
            }

            if (start1 == this._text.Length && start2 == text.Length)
                return 0;
            else if (start2 == text.Length)
                return 1;
            return -1;
        }

        /// <summary>
        /// Advances both indices by one on identical characters. If they differ and autoConvert is
        /// set, it asks CharSetBase.m_adc for an object at each position. When the two are equal,
        /// each index advances by the length of its p_hgo. It returns false at the end of either
        /// string or on a mismatch.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected virtual bool MatchStep(string source, ref int sourceIndex, string input, ref int inputIndex, bool autoConvert)
        {
            if (sourceIndex >= source.Length || inputIndex >= input.Length)
                return false;

            if (source[sourceIndex] == input[inputIndex])
            {
                sourceIndex++;
                inputIndex++;
                return true;
            }
            else
            {
                if (!autoConvert)
                    return false;

                CharSetBase sourceCharSet = CharSetBase.m_adc(source, sourceIndex);

                CharSetBase inputCharSet = CharSetBase.m_adc(input, inputIndex);

                if (sourceCharSet == inputCharSet)
                {
                    sourceIndex += sourceCharSet.p_hgo.Length;
                    inputIndex += inputCharSet.p_hgo.Length;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shallow copy: the clone shares the same aliases array.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    #endregion

    #region Must Be One of Segment Items

    public int MinValue
    {
        get { return _minValue; }
    }

    public int MaxValue
    {
        get { return _maxValue; }
    }

    /// <summary>
    /// Falls back to NoValue (-1) when nothing is selected.
    /// </summary>
    public int Value
    {
        get
        {
            if (_selectedItem != null)
                return _selectedItem.Value;
            else
                return NoValue;
        }
    }

    public Action<int> ValueChangedCallback
    {
        get
        {
            return _valueChangedCallback;
        }
        set
        {
            _valueChangedCallback = value;
        }
    }

    /// <summary>
    /// Selects by value, or clears the selection when no item in range has it. Unlike
    /// SelectedIndex, it does not invoke ValueChangedCallback.
    /// </summary>
    public void SetValue(int value)
    {
        SegmentItem item = FindItem(value);
        if (!object.ReferenceEquals(item, _selectedItem))
        {
            _selectedItem = item;
            int selEnd = Math.Min(SelectionEnd, Length);
            m_hae(selEnd, selEnd);
        }
    }

    /// <summary>
    /// Throws when min exceeds max. A range equal to the current one is a no-op. Otherwise _items
    /// is rebuilt from _allItems and the length limits are recomputed. Example: values 1..12 with
    /// SetRange(1, 6) leaves six items.
    /// </summary>
    public void SetRange(int min, int max)
    {
        if (min > max)
        {
            throw new ArgumentException(SR.GetString("IntegerSegment.Limit"));
        }
        if (_minValue != min || _maxValue != max)
        {
            _minValue = min;
            _maxValue = max;
            // A new list rather than clearing the old one, so _allItems and saved states are left
            // untouched.
            _items = new List<SegmentItem>();
            foreach (SegmentItem item in _allItems)
            {
                if (item.Value >= _minValue && item.Value <= _maxValue)
                    _items.Add(item);
            }

            int maxLength = 0, minLength = int.MaxValue;


            foreach (SegmentItem item in _items)
            {
                if (item.Text.Length > maxLength)
                    maxLength = item.Text.Length;

                if (item.Text.Length < minLength)
                    minLength = item.Text.Length;
            }
            // If no item falls in the range, the list is empty and the fallbacks give lengths
            // 0..int.MaxValue.
            _maxLength = maxLength == 0 ? int.MaxValue : maxLength;
            _minLength = minLength == int.MaxValue ? 0 : minLength;
            _partialText = string.Empty;
            // A selected item that fell outside the range is dropped, because FindItem only
            // searches the filtered list.
            if (_selectedItem != null)
                _selectedItem = FindItem(_selectedItem.Value);
        }
    }

    /// <summary>
    /// Clamps value into MinValue..MaxValue and then selects it. Example: with a maximum of 12, 15
    /// selects the item valued 12, if one exists.
    /// </summary>
    public void RemoveAt(int value)
    {
        if (value > MaxValue)
        {
            value = MaxValue;
        }
        if (value < MinValue)
        {
            value = MinValue;
        }
        SetValue(value);
    }


    private void OnValueChanged()
    {
        if (ValueChangedCallback != null)
            ValueChangedCallback(Value);
    }

    /// <summary>
    /// Only when nothing is selected is the argument looked up: it returns that value if an item
    /// has it, otherwise NoValue. With a selection, it returns the selected value and ignores the
    /// argument.
    /// </summary>
    public int GetItem(int value)
    {
        if (_selectedItem == null)
        {
            SegmentItem item = FindItem(value);
            if (item != null)
                return item.Value;
        }
        return Value;
    }

    /// <summary>
    /// Only when nothing is selected and prompts are shown is the argument looked up: it returns
    /// that item's text if found. Otherwise it returns the current Text.
    /// </summary>
    public string FormatValue(int value)
    {
        if (_selectedItem == null && ShowPromptChar)
        {
            SegmentItem item = FindItem(value);
            if (item != null)
                return item.Text;
        }
        return Text;
    }
    #endregion
}
