/*
 * Extends a segmented text editor with mask-aware reading, selection removal and text assignment.
 * GetDisplayText builds the value from masked and choice segments up to a cutoff index, padding
 * unfilled parts with spaces. SetFormattedText spreads one string over the editable segments: each
 * segment consumes a prefix through the shared ref string, and the method backtracks when later
 * segments reject the rest. SetTextAcrossSegments instead feeds the string through every
 * value-setting segment in a single pass. In plain-text mode, reading, removal and selected text
 * skip the segment logic.
 */
using System;
using System.Text;
using GrapeCity.Windows.Text;

internal class MaskedTextBox : SegmentedText2
{
	/// <summary>
	/// Shared predicate that GetDisplayText combines with status and length checks to pick its
	/// cutoff segment; it joins a LiteralSegment type rule with a default rule.
	/// </summary>
	public static ISegmentFilter SegmentRules = new CompositeRule(new TypeMatchRule(typeof(LiteralSegment), false), new DefaultRule(), true);
	
	/// <summary>
	/// Rebuilt on every read by GetDisplayText; nothing is cached.
	/// </summary>
	public string Value
	{
	    get
	    {
		return GetDisplayText();
	    }
	}
	
	public bool HasSelectedText
	{
	    get
	    {
		// Start and end are ordered so the loop runs forward whichever way the selection was made.
		CharPosition start = SelectionStart <= SelectionEnd ? SelectionStart : SelectionEnd;
		CharPosition end = SelectionStart <= SelectionEnd ? SelectionEnd : SelectionStart;
		for (int i = start.SegmentIndex; i <= end.SegmentIndex; i++)
		{
		    // Indices outside the segment list are skipped rather than indexed.
		    if (i >= 0 && i < Segments.Count)
		    {
			MaskedSegment maskedSegment = Segments[i] as MaskedSegment;
			if (maskedSegment != null)
			{
			    if (maskedSegment.IsActive())
			    {
				// An active masked segment counts when it has its own non-empty range, when its
				// end lies strictly inside it, or when the whole selection is collapsed.
				if (maskedSegment.SelectionStart != maskedSegment.SelectionEnd || ((maskedSegment.SelectionEnd > 0 && maskedSegment.SelectionEnd < maskedSegment.Length) || start == end))
				{
				    return true;
				}
			    }
			}
		    }
		}
		return false;
	    }
	}
	
	internal class RemoveSelectionHandler : EditAction2
	{
	    
	    public RemoveSelectionHandler()
	    {
	    }
	    
	    /// <summary>
	    /// A collapsed selection succeeds with no change. Otherwise each segment in the range
	    /// removes its own part, and the caret collapses into the first editable segment.
	    /// </summary>
	    public void Execute(OperationTarget target, OperationContext context)
	    {
		MaskedTextBox textBox = target as MaskedTextBox;
		if (textBox != null)
		{
		    if (textBox.SelectionStart == textBox.SelectionEnd)
		    {
			context.OperationResult |= OperationResult.Success;
			return;
		    }

		    if (textBox.IsPlainTextMode)
		    {
			context.OperationResult |= textBox.Remove();
			return;
		    }

		    OperationResult result = OperationResult.Success;

		    CharPosition start = textBox.SelectionStart < textBox.SelectionEnd ? textBox.SelectionStart : textBox.SelectionEnd;
		    CharPosition end = textBox.SelectionStart < textBox.SelectionEnd ? textBox.SelectionEnd : textBox.SelectionStart;
		    int firstEditable = -1;
		    bool hasSelection = false;
		    for (int i = start.SegmentIndex; i <= end.SegmentIndex; i++)
		    {
			ISegment segment = textBox.Segments[i];
			if (SegmentedText2.EditableSegmentFilter.m_tl(segment))
			{
			    if (firstEditable == -1)
			    {
				firstEditable = i;
			    }

			    // An empty segment with a nonzero minimum length also counts, so a selection
			    // spanning an unfilled required segment is not reported as failure.
			    if (segment.SelectionStart != segment.SelectionEnd || (segment.Length == 0 && segment.MinimumLength != 0))
			    {
				hasSelection = true;
			    }
			}

			MaskedSegment maskedSegment = segment as MaskedSegment;

			// Active masked segments are left alone; every other segment in range removes its
			// part, and the results are OR-ed together.
			if (maskedSegment == null || !maskedSegment.IsActive())
			{
			    result |= segment.Remove();
			}
		    }


		    // The removals above have already run; this only sets the reported result.
		    if (hasSelection == false || firstEditable == -1)
		    {
			context.OperationResult |= OperationResult.Fail;
			return;
		    }

		    // The caret goes to the lower selection bound of that segment; for example, a range
		    // 5..2 in segment 1 gives caret (1,2).
		    int offset = Math.Min(textBox.Segments[firstEditable].SelectionStart, textBox.Segments[firstEditable].SelectionEnd);
		    textBox.SetSelection(new CharPosition(firstEditable, offset), new CharPosition(firstEditable, offset));

		    context.OperationResult |= result;
		    return;
		}
	    }
	}
	
	public string GetDisplayText()
	{
	    if (this.IsPlainTextMode)
	    {
		return PlainText;
	    }
	    // The loop below runs from 0 to this index inclusive, so a result of -1 yields an empty
	    // string.
	    int lastIndex = this.Segments.m_fnp<ISegment>((ISegment segment) => { return SegmentRules.m_tl(segment) && segment.Status != SegmentStatus.Empty && segment.Length > 0; });
	    char padChar = ' ';
	    StringBuilder builder = new StringBuilder();
	    for (int i = 0; i <= lastIndex; i++)
	    {
		ISegment segment = this.Segments[i];
		if (segment is MaskedSegment)
		{
		    // The final segment is left unpadded, so no trailing spaces are added. Earlier ones
		    // are padded to MinimumLength; for example, "12" with minimum 4 becomes "12  ".
		    if (i == lastIndex)
		    {
			builder.Append((segment as MaskedSegment).Value);
		    }
		    else
		    {
			builder.Append((segment as MaskedSegment).Value.PadRight(segment.MinimumLength, padChar));
		    }
		}
		else if (segment is ChoiceSegment)
		{
		    // A choice segment adds its text only when Full, otherwise spaces. Other segment types
		    // add nothing.
		    builder.Append(segment.Status == SegmentStatus.Full ? segment.Text : new string(padChar, segment.MinimumLength));
		}
	    }

	    return builder.ToString();
	}
	
	public OperationResult SetFormattedText(string val)
	{
	    // Null is treated as empty, and empty input or a text with no segments goes through
	    // SetText.
	    if (val == null)
	    {
		val = string.Empty;
	    }
	    if (!HasSegments || string.IsNullOrEmpty(val))
	    {
		return SetText(ref val);
	    }
	    OperationResult res = SetSegmentsRecursive(0, ref val);
	    // Any text the segments did not consume turns the result into a failure.
	    if (val != null && val.Length > 0)
	    {
		res |= OperationResult.Fail;
	    }
	    ResetSelection();
	    return res;
	}
	
	protected virtual OperationResult SetSegmentsRecursive(int indx, ref string val)
	{
	    string text = val;
	    int txtChangedLen = 0;
	    int lenTxt = 0;
	    ISegment seg = this.Segments[indx];
	    // Non-editable segments are skipped; running past the last segment fails.
	    while (!SegmentedText2.EditableSegmentFilter.m_tl(seg))
	    {
		indx++;
		if (indx >= this.Segments.Count)
		{
		    return OperationResult.Fail;
		}
		seg = this.Segments[indx];
	    }
	    OperationResult res = OperationResult.Success;
	    ITextValueSetter setter = seg as ITextValueSetter;
	    if (setter != null)
	    {
		res = setter.SetValue(ref val);
	    }
	    else
	    {
		res = seg.SetText(ref val);
	    }

	    // Any result other than plain Success, combined flags included, counts as failure.
	    if (res != OperationResult.Success)
	    {
		return OperationResult.Fail;
	    }
	    // Counts consumed characters; "12345" leaving "45" gives 3.
	    txtChangedLen = text.Length - val.Length;
	    lenTxt = seg.CurrentLength;
	    int nextFull = this.Segments.m_fno<ISegment>(indx + 1, SegmentedText2.IsFocusableSegment);
	    // The recursion stops here with Success; any leftover text stays in val for the caller to
	    // check.
	    if (nextFull == -1 || indx == this.Segments.Count - 1)
	    {
		return OperationResult.Success;
	    }
	    // All input is used up, so the later segments are cleared and keep no old values.
	    if (val == string.Empty)
	    {
		for (int j = indx + 1; j < this.Segments.Count; j++)
		{
		    this.Segments[j].Clear();
		}
		return OperationResult.Success;
	    }

	    res = SetSegmentsRecursive(indx + 1, ref val);
	    if (res == OperationResult.Success)
	    {
		return OperationResult.Success;
	    }
	    // Backtracking gives the segment ever shorter prefixes of the original; with 3 consumed of
	    // "12345" it tries "12", then "1", then "".
	    for (int i = 1; i <= txtChangedLen; i++)
	    {
		val = text.Substring(0, txtChangedLen - i);
		setter = seg as ITextValueSetter;
		if (setter != null)
		{
		    res = setter.SetValue(ref val);
		}
		else
		{
		    res = seg.SetText(ref val);
		}
		// Gives up once the segment drops below its minimum length.
		if (seg.CurrentLength < seg.MinimumLength)
		{
		    return OperationResult.Fail;
		}

		// The rest is retried only if the segment's length changed. The unconsumed tail is
		// appended; for example, i=1 on "12345" adds "345".
		if (res == OperationResult.Success && lenTxt != seg.CurrentLength)
		{
		    lenTxt = seg.CurrentLength;
		    val += text.Substring(txtChangedLen - i);
		    res = SetSegmentsRecursive(indx + 1, ref val);
		    if (res == OperationResult.Success)
		    {
			return OperationResult.Success;
		    }
		}
	    }

	    return OperationResult.Fail;
	}
	
	public OperationResult SetTextAcrossSegments(string val)
	{
	    if (val == null)
	    {
		val = string.Empty;
	    }
	    if (!HasSegments || string.IsNullOrEmpty(val))
	    {
		return SetText(ref val);
	    }
	    OperationResult res = SetSegmentsValue(ref val);
	    ResetSelection();
	    return res;
	}
	
	protected virtual OperationResult SetSegmentsValue(ref string val)
	{
	    string text = val;
	    foreach (ISegment segment in this.Segments)
	    {
		ITextValueSetter setter = segment as ITextValueSetter;
		if (setter != null)
		{
		    OperationResult res = OperationResult.Success;
		    MaskedSegment maskedSegment = setter as MaskedSegment;
		    if (maskedSegment != null)
		    {
			// MaximumBound is set to MinimumBound just for this call and restored afterwards.
			int maximum = maskedSegment.MaximumBound;
			maskedSegment.MaximumBound = maskedSegment.MinimumBound;
			res = maskedSegment.SetValue(ref val);
			maskedSegment.MaximumBound = maximum;
		    }
		    else if (string.IsNullOrEmpty(val))
		    {
			segment.Clear();
		    }
		    else
		    {
			res = setter.SetValue(ref val);
		    }

		    if (res != OperationResult.Success)
		    {
			return OperationResult.Fail;
		    }
		}
	    }

	    // Succeeds only if some text was consumed; unlike SetFormattedText, leftover text is not a
	    // failure here.
	    return text == val ? OperationResult.Fail : OperationResult.Success;
	}
	
	public override string GetSelectedText(bool postBreak, bool selectTxt)
	{
	    if (!selectTxt)
	    {
		return base.GetSelectedText(postBreak, false);
	    }
	    else
	    {
		return GetSelectedText2(postBreak);
	    }
	}
	
	protected string GetSelectedText2(bool postBreak)
	{
	    if (this.SelectionStart == this.SelectionEnd)
	    {
		return string.Empty;
	    }
	    if (IsPlainTextMode)
	    {
		return base.GetSelectedText(postBreak);
	    }
	    StringBuilder sb = new StringBuilder();
	    // Walks every segment rather than just the selected range, and skips active masked ones.
	    // With postBreak, only editable segments add m_gzy(); otherwise each adds its
	    // SelectedText.
	    foreach (ISegment s in this.Segments)
	    {
		MaskedSegment maskedSegment = s as MaskedSegment;
		if (maskedSegment != null && maskedSegment.IsActive())
		{
		    continue;
		}
		if (postBreak)
		{
		    if (SegmentedText2.EditableSegmentFilter.m_tl(s))
		    {
			sb.Append(s.m_gzy());
		    }
		}
		else
		{
		    sb.Append(s.SelectedText);
		}
	    }
	    return sb.ToString();
	}
}
