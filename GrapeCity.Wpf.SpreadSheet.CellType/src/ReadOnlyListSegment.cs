/*
 * Adds a ReadOnly switch to ChoiceSegment. While it is on, edits cannot change the chosen item:
 * typing only moves the caret over characters that match the current text, removal and paste
 * collapse the selection, Clear just moves the caret to the start, and a selection reset reselects
 * the item matching the text. While it is off, every overridden call goes to the base class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class ReadOnlyListSegment : ChoiceSegment
{
    private bool _readOnly;

    public ReadOnlyListSegment(string[] items)
        : base(items)
    {
    }

    public bool ReadOnly
    {
        get
        {
            return _readOnly;
        }
        set
        {
            _readOnly = value;
        }
    }

    protected override void ValidateItems(string[] items)
    {
        if (items == null)
            throw new ArgumentNullException("items");
    }

    protected override void ValidateItem(string item)
    {
        // Only null is rejected; empty strings are accepted as items.
        if (item == null)
            throw new ArgumentException(SR.GetString("ArgumentException.CanNotAddNullOrEmptyItem"));
    }

    public override void Clear()
    {
        if (ReadOnly)
            SelectCore(0, 0);
        else
            base.Clear();
    }

    public override OperationResult PasteText(ref string text)
    {
        if (ReadOnly)
        {
            // Collapses to the lower end of the selection so Insert matches from there.
            int selection = SelectionStart <= SelectionEnd ? SelectionStart : SelectionEnd;
            SelectCore(selection, selection);
            return Insert(ref text);
        }
        return base.PasteText(ref text);
    }

    public override OperationResult Insert(ref string text)
    {
        if (ReadOnly)
        {
            if (text != null && text.Length > 0)
            {
                // Compares at most the characters left after the caret, with AutoConvert passed as
                // string.Compare's ignoreCase flag under the invariant culture. Example: text
                // "Apple", caret 2, typed "ples": 3 characters match, the caret moves to 5 and "s"
                // is handed back.
                int count = (Text.Length - SelectionEnd < text.Length) ? (Text.Length - SelectionEnd) : text.Length;
                // A mismatch fails without moving the caret or consuming text.
                if (string.Compare(Text, SelectionEnd, text, 0, count, AutoConvert, CultureInfo.InvariantCulture) != 0)
                    return OperationResult.Fail;

                SelectCore(SelectionEnd + count, SelectionEnd + count);
                text = text.Substring(count);
            }
            return OperationResult.Success;
        }
        return base.Insert(ref text);
    }

    public override OperationResult Remove()
    {
        if (ReadOnly)
        {
            int selection = SelectionStart <= SelectionEnd ? SelectionStart : SelectionEnd;
            SelectCore(selection, selection);
            return OperationResult.Success;
        }
        return base.Remove();
    }

    protected override void ResetSelection()
    {
        base.ResetSelection();

        if (ReadOnly)
        {
            int index = -1;
            // Exact, case-sensitive search for the item equal to the current text. With no match,
            // -1 is passed to SetSelection.
            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i] == Text)
                {
                    index = i;
                    break;
                }
            }
            SetSelection(index);
        }
    }

}
