/*
 * Lets a user fill a segment by choosing one of a fixed list of strings, so the value is either
 * nothing (selectedIndex -1) or exactly one list item. Typed or pasted text goes through Insert
 * and ResolveInsert, which narrow the candidate items one character at a time and can complete a
 * unique match. SetText and SetValue replace the value through MatchInput, which picks the longest
 * item that the input starts with. Both paths compare characters with MatchStep, and the caret is
 * moved through the base class Select.
 */
using System;
using System.Text;
using System.Collections.Generic;

using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class ChoiceSegment : AbstractSegment, ITextValueSetter
{
	/// <summary>
	/// This is the segment's own list. The constructor and the Items setter copy the caller's array
	/// into a new list, and RestoreState refills the list in place.
	/// </summary>
	private List<string> items;

	/// <summary>
	/// These hold the lengths of the shortest and longest item and are recomputed whenever the
	/// items change. Text pads to the minimum, and IsOver treats reaching the maximum as complete.
	/// </summary>
	private  int minimumLength = 0;
	/// <summary>
	/// This is an index into items, or -1 when the segment is empty. Every reader checks for -1
	/// before indexing.
	/// </summary>
	private int selectedIndex = -1;
	private bool autoConvert = true;
	/// <summary>
	/// While this is false, assignments to AutoConvert are ignored.
	/// </summary>
	private bool autoConvertLocked = true;
	private int maximumLength = int.MaxValue;
	// 将指定的字符串数组作为选项列表。
	public ChoiceSegment(string[] choices)
	{
		// Throws for a null or empty array, and for any null or empty item, so both lengths come
		// from real items. Example: {"AM", "PM", "Noon"} gives a minimum of 2 and a maximum of 4.
		this.ValidateItems(choices);
		var longest = 0;
		var shortest = int.MaxValue;
		foreach (var text in choices)
		{
			this.ValidateItem(text);
			if (text.Length > longest)
			{
				longest = text.Length;
			}
			if (text.Length < shortest)
			{
				shortest = text.Length;
			}
		}
		this.items = new List<string>(choices);
		this.maximumLength = ((longest == 0) ? int.MaxValue : longest);
		this.minimumLength = ((shortest == int.MaxValue) ? 0 : shortest);
	}
	// 获取或设置段的多个选项列表。
	public string[] Items 
	{
		get { return this.items.ToArray(); }
		set
		{
			this.ValidateItems(value);
			var longest = 0;
			var shortest = int.MaxValue;
			foreach (var text in value)
			{
				this.ValidateItem(text);
				if (text.Length > longest)
				{
					longest = text.Length;
				}
				if (text.Length < shortest)
				{
					shortest = text.Length;
				}
			}
			this.items = new List<string>(value);
			this.maximumLength = ((longest == 0) ? int.MaxValue : longest);
			this.minimumLength = ((shortest == int.MaxValue) ? 0 : shortest);
			// The old index may not fit the new list, so the selection is dropped and the caret
			// returns to 0.
			this.ResetSelection();
			this.Select(0, 0);
		}
	}
	public override bool AutoConvert
	{
		get { return this.autoConvert; }
		set
		{
			if (this.autoConvertLocked)
			{
				this.autoConvert = value;
			}
		}
	}
	// 获取或设置一个值，该值指示是否允许用 CAPS LOCK 键来转换字符。
	public bool AutoConvertLocked 
	{
		get { return this.autoConvertLocked; }
		set { this.autoConvertLocked = value; }
	}

	public int SelectedIndex
	{
		get { return this.selectedIndex; }
		set
		{
			// Any out-of-range value becomes "no selection". Only a real change moves the caret,
			// and the caret is clamped to the segment length.
			if (value < 0 || value >= this.items.Count)
			{
				value = -1;
			}
			if (this.selectedIndex != value)
			{
				this.selectedIndex = value;
				var caret = Math.Min(base.SelectionEnd, base.Length);
				this.Select(caret, caret);
			}
		}
	}

	/// <summary>
	/// Matches one unit of source against input and advances both indexes by reference. An exact
	/// character match advances each index by 1. Otherwise, with convert on, the CharSetBase parsed
	/// at each position is compared, and on equality each index advances by its own parsed length.
	/// At the end of either string it returns false and leaves both indexes unchanged.
	/// </summary>
	protected virtual bool MatchStep(string source, ref int sourceIndex, string input, ref int inputIndex, bool convert)
	{
		if (sourceIndex >= source.Length || inputIndex >= input.Length)
		{
			return false;
		}
		if (source[sourceIndex] == input[inputIndex])
		{
			sourceIndex++;
			inputIndex++;
			return true;
		}
		if (!convert)
		{
			return false;
		}
		var sourceCharSet = CharSetBase.Parse(source, sourceIndex);
		var inputCharSet = CharSetBase.Parse(input, inputIndex);
		if (sourceCharSet == inputCharSet)
		{
			sourceIndex += sourceCharSet.Characters.Length;
			inputIndex += inputCharSet.Characters.Length;
			return true;
		}
		return false;
	}

	// 移动当前选项，
	public virtual void MoveSelection(int offset, bool wrap)
	{
		if (SelectionStart != SelectionEnd)
		{
			Select(SelectionEnd, SelectionEnd);
		}
		if (offset == 0 || this.items.Count <= 0)
		{
			return;
		}
		var count = this.items.Count;
		var index = this.selectedIndex;
		// Stepping from "no selection" picks the first item for a positive offset and the last
		// item for a negative one.
		if (index == -1)
		{
			if (offset > 0)
			{
				index = 0;
			}
			else
			{
				index = count - 1;
			}
		}
		else if (index == 0 && offset < 0)
		{
			if (wrap)
			{
				index = count - 1;
			}
			else
			{
				return;
			}
		}
		else if (index == count - 1 && offset > 0)
		{
			if (wrap)
			{
				index = 0;
			}
			else
			{
				return;
			}
		}
		else
		{
			// Steps from inside the list are clamped rather than wrapped. Example: with five items
			// at index 2, an offset of +10 lands on 4.
			index += offset;
			if (index < 0)
			{
				index = 0;
			}
			else if (index >= count)
			{
				index = count - 1;
			}
		}
		this.selectedIndex = index;
		// Keeps the caret inside the newly selected item, which may be shorter than the old one.
		if (SelectionEnd > Text.Length)
		{
			Select(Text.Length, Text.Length);
		}
	}

	// 检查一个选项列表
	protected virtual void ValidateItems(string[] values)
	{
		if (values == null || values.Length == 0)
		{
			throw new ArgumentNullException("items");
		}
	}

	// 检查一个选项
	protected virtual void ValidateItem(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new ArgumentException(SR.GetString("ArgumentException.CanNotAddNullOrEmptyItem"));
		}
	}

	protected virtual void ResetSelection()
	{
		this.selectedIndex = -1;
	}

	protected void SetSelection(int index)
	{
		this.selectedIndex = index;
	}

	public override int MinimumLength
	{
		get { return this.minimumLength; }
	}

	public override int MaximumLength
	{
		get { return this.maximumLength; }
	}

	public override int CurrentLength
	{
		get
		{
			if (this.selectedIndex != -1)
			{
				return this.items[this.selectedIndex].Length;
			}
			return 0;
		}
	}

	/// <summary>
	/// Finished means the value has reached the longest item length or no other item extends it.
	/// Example: with items {"A", "AB"}, "A" selected gives false and "AB" selected gives true.
	/// </summary>
	public override bool IsOver
	{
		get
		{
			var text = (this.selectedIndex == -1) ? string.Empty : this.items[this.selectedIndex];
			if (text.Length >= this.maximumLength)
			{
				return true;
			}
			foreach (var item in this.items)
			{
				if (item.Length > text.Length && item.StartsWith(text))
				{
					return false;
				}
			}
			return true;
		}
	}

	public override SegmentStatus Status
	{
		get
		{
			if (this.selectedIndex == -1)
			{
				return SegmentStatus.Empty;
			}
			return SegmentStatus.Full;
		}
	}

	public override string Text
	{
		get
		{
			var text = (this.selectedIndex == -1) ? string.Empty : this.items[this.selectedIndex];
			if (this.ShowPromptChar)
			{
				// An empty segment shows MinimumLength prompt characters.
				return text.PadRight(this.MinimumLength, this.PromptChar);
			}
			return text;
		}
	}

	/// <summary>
	/// With AutoConvert on, an exact match is tried first with conversion switched off. If it
	/// succeeds, a converted match is also tried and kept only when it succeeds and the base Length
	/// grows. Otherwise the exact match is run again, so the selection and the consumed input
	/// reflect it. If the exact match fails, the converted match decides.
	/// </summary>
	public override OperationResult SetText(ref string input)
	{
		if (!this.AutoConvert)
		{
			return this.MatchInput(ref input, this.PromptChar);
		}
		this.autoConvert = false;
		var text = input;
		var operationResult = this.MatchInput(ref text, this.PromptChar);
		this.autoConvert = true;
		if (operationResult == OperationResult.Success)
		{
			var length = base.Length;
			var convertedInput = input;
			var convertedResult = this.MatchInput(ref convertedInput, this.PromptChar);
			if (convertedResult == OperationResult.Success && base.Length > length)
			{
				input = convertedInput;
				return convertedResult;
			}
			this.autoConvert = false;
			text = input;
			operationResult = this.MatchInput(ref text, this.PromptChar);
			this.autoConvert = true;
			input = text;
			return operationResult;
		}
		return this.MatchInput(ref input, this.PromptChar);
	}

	// 用空格作为提示符设置段的值
	public OperationResult SetValue(ref string input)
	{
		// Uses the same ordering as SetText, but a space rather than PromptChar marks a blank run.
		if (!this.AutoConvert)
		{
			return this.MatchInput(ref input, ' ');
		}
		this.autoConvert = false;
		var text = input;
		var operationResult = this.MatchInput(ref text, ' ');
		this.autoConvert = true;
		if (operationResult != OperationResult.Success)
		{
			return this.MatchInput(ref input, ' ');
		}
		var length = base.Length;
		var convertedInput = input;
		var convertedResult = this.MatchInput(ref convertedInput, ' ');
		if (convertedResult == OperationResult.Success && base.Length > length)
		{
			input = convertedInput;
			return convertedResult;
		}
		this.autoConvert = false;
		text = input;
		operationResult = this.MatchInput(ref text, ' ');
		this.autoConvert = true;
		input = text;
		return operationResult;
	}

	// 执行设置文本的操作
	protected OperationResult MatchInput(ref string input, char prompt)
	{
		// Each item is matched from the start of the input with its own pair of indexes. The
		// longest item that is fully consumed wins, and the earlier item wins on equal length.
		// Example: with items {"PM", "PMX"}, input "PM12" and AutoConvert off, "PMX" fails on '1'.
		// "PM" is selected, the caret goes to 2 and the input becomes "12".
		var inputIndexes = new int[this.items.Count];
		var itemIndexes = new int[this.items.Count];
		var mismatched = new bool[this.items.Count];
		int best;
		OperationResult operationResult;
		for (var i = 0; i < this.items.Count; i++)
		{
			inputIndexes[i] = 0;
			itemIndexes[i] = 0;
			mismatched[i] = false;
		}

		best = -1;
		for (var j = 0; j < this.items.Count; j++)
		{
			var text = this.items[j];
			while (itemIndexes[j] < text.Length)
			{
				if (!this.MatchStep(text, ref itemIndexes[j], input, ref inputIndexes[j], this.AutoConvert))
				{
					mismatched[j] = true;
					break;
				}
				// If the input runs out before the item ends, the item does not match. For
				// example, "P" does not match "PM".
				if (inputIndexes[j] >= input.Length && itemIndexes[j] < text.Length)
				{
					mismatched[j] = true;
					break;
				}
			}
			if (!mismatched[j])
			{
				if (best == -1 || this.items[j].Length > this.items[best].Length)
				{
					best = j;
				}
			}
		}

		operationResult = OperationResult.Success;
		// When no item matched, a leading run of MinimumLength prompt or blank characters is
		// consumed and clears the value. Any other input gets HasInvalid, and both the input and
		// the selection stay unchanged.
		if (best == -1)
		{
			var promptRun = new string(prompt, this.MinimumLength);
			var blankRun = new string(MaskedSegment.BlankChar, this.MinimumLength);
			if (input.StartsWith(promptRun) || input.StartsWith(blankRun))
			{
				input = input.Substring(this.MinimumLength);
				this.Clear();
			}
			else
			{
				operationResult |= OperationResult.HasInvalid;
			}
		}
		else
		{
			// inputIndexes[best] holds how many input characters the winning item consumed.
			input = input.Substring(inputIndexes[best]);
			this.selectedIndex = best;
			this.Select(this.items[best].Length, this.items[best].Length);
		}
		return operationResult;
	}

	public override OperationResult Insert(ref string text)
	{
		var selectionStart = Math.Min(this.SelectionStart, this.SelectionEnd);
		if (string.IsNullOrEmpty(text) || selectionStart >= this.MaximumLength)
		{
			return OperationResult.Success;
		}
		bool hasInvalid;
		var chosen = this.ResolveInsert(ref selectionStart, ref text, out hasInvalid);
		// An empty result means no item took the input and the input is unchanged. Inside the
		// current text this is a failure. At or past the end of the text the input is left to the
		// caller.
		if (chosen == string.Empty)
		{
			if (selectionStart < this.Text.Length)
			{
				return OperationResult.Fail;
			}
			if (!hasInvalid)
			{
				return OperationResult.Success;
			}
			return OperationResult.HasInvalid;
		}
		else
		{
			this.selectedIndex = this.items.IndexOf(chosen);
			this.Select(selectionStart, selectionStart);
			if (!hasInvalid)
			{
				return OperationResult.Success;
			}
			return OperationResult.HasInvalid;
		}
	}

	/// <summary>
	/// With no selection, matching starts from 0. Otherwise the text before the caret must be a
	/// prefix of every candidate. Each round advances every live candidate by one MatchStep,
	/// scanning from the last item, so chosenIndex ends at the lowest index that matched. A round
	/// with no match skips input and sets hasInvalid. A round with exactly one match stops the
	/// search.
	/// </summary>
	protected virtual string ResolveInsert(ref int position, ref string input, out bool hasInvalid)
	{
		hasInvalid = false;
		var start = position;
		var prefix = string.Empty;
		if (this.selectedIndex == -1)
		{
			start = 0;
		}
		if (start != 0)
		{
			prefix = this.Text.Substring(0, start);
		}
		var chosenIndex = -1;
		var candidateCount = 0;
		var inputIndexes = new int[this.items.Count];
		var itemIndexes = new int[this.items.Count];
		var candidates = new bool[this.items.Count];
		for (var i = 0; i < this.items.Count; i++)
		{
			inputIndexes[i] = 0;
			itemIndexes[i] = start;
			// The prefix test ignores case while AutoConvert is on and uses a null culture.
			candidates[i] = this.items[i].StartsWith(prefix, this.AutoConvert, null);
		}

		var inputUsedUp = false;
		while (!inputUsedUp)
		{
			inputUsedUp = true;
			var matchedCount = 0;
			var nextCandidates = new bool[this.items.Count];
			candidates.CopyTo(nextCandidates, 0);
			for (var j = this.items.Count - 1; j >= 0; j--)
			{
				if (candidates[j])
				{
					var candidate = this.items[j];
					if (itemIndexes[j] >= candidate.Length && itemIndexes[j] > position)
					{
						matchedCount++;
						chosenIndex = j;
					}
					else if (this.MatchStep(candidate, ref itemIndexes[j], input, ref inputIndexes[j], this.AutoConvert))
					{
						nextCandidates[j] = true;
						matchedCount++;
						chosenIndex = j;
						if (inputIndexes[j] < input.Length)
						{
							inputUsedUp = false;
						}
					}
					else
					{
						nextCandidates[j] = false;
						// A failing candidate still skips one input character. That matters only
						// when no candidate matched this round, because then the candidates are
						// kept for the next round.
						inputIndexes[j]++;
						if (inputIndexes[j] < input.Length)
						{
							inputUsedUp = false;
						}
					}
				}
			}

			if (matchedCount == 0)
			{
				if (candidateCount == 1)
				{
					break;
				}
				hasInvalid = true;
			}
			else
			{
				if (matchedCount == 1)
				{
					candidateCount = 1;
					break;
				}
				candidateCount = matchedCount;
				nextCandidates.CopyTo(candidates, 0);
			}
		}

		if (candidateCount <= 0)
		{
			return string.Empty;
		}
		// A unique candidate is completed. Example: with items {"Jan", "Jun", "Jul"}, nothing
		// selected, AutoConvert off and input "Jul", 'u' drops "Jan" and 'l' leaves only "Jul".
		// The caret goes to 3 and the input becomes empty.
		if (candidateCount == 1)
		{
			var chosen = this.items[chosenIndex];
			position = chosen.Length;
			while (this.MatchStep(chosen, ref itemIndexes[chosenIndex], input, ref inputIndexes[chosenIndex], this.AutoConvert))
			{
			}
		}
		else
		{
			// When several candidates remain, a fully matched one is preferred; otherwise the
			// lowest-index survivor is kept. Example: with the same items and input "J", "Jan" is
			// picked and the caret is placed at 1.
			for (var k = candidates.Length - 1; k >= 0; k--)
			{
				if (candidates[k] && itemIndexes[k] >= this.items[k].ToString().Length && itemIndexes[k] >= itemIndexes[chosenIndex])
				{
					chosenIndex = k;
				}
			}
			position = itemIndexes[chosenIndex];
		}
		if (inputIndexes[chosenIndex] >= input.Length)
		{
			input = string.Empty;
		}
		else
		{
			input = input.Substring(inputIndexes[chosenIndex]);
		}
		return this.items[chosenIndex];
	}

	public override OperationResult PasteText(ref string input)
	{
		return this.Insert(ref input);
	}

	public override OperationResult Remove()
	{
		// Deleting any range clears the whole choice. A bare caret deletes nothing.
		if (SelectionStart != SelectionEnd)
		{
			this.selectedIndex = -1;
			this.Select(0, 0);
		}
		return OperationResult.Success;
	}

	public override void Clear()
	{
		this.selectedIndex = -1;
		this.Select(0, 0);
	}

	public override object CreateState()
	{
		return new ChoiceSegmentState(this);
	}

	/// <summary>
	/// The list is refilled from the state's own copy, so the state is not shared with the segment.
	/// Other state objects restore only the base state.
	/// </summary>
	public override void RestoreState(object options)
	{
		base.RestoreState(options);
		var state = options as ChoiceSegmentState;
		if (state != null)
		{
			this.selectedIndex = state.selectedIndex;
			this.items.Clear();
			this.items.AddRange(state.items);
			this.autoConvert = state.autoConvert;
			this.autoConvertLocked = state.autoConvertLocked;
			this.maximumLength = state.maximumLength;
			this.minimumLength = state.minimumLength;
		}
	}

	// 保存段的状态
	protected class ChoiceSegmentState : AbstractSegment.SegmentState
	{
		public int selectedIndex;
		public List<string> items;
		public bool autoConvert;
		public bool autoConvertLocked;
		public int minimumLength;
		public int maximumLength;

		public ChoiceSegmentState(ChoiceSegment segment) : base(segment)
		{
			this.selectedIndex = segment.selectedIndex;
			this.items = new List<string>();
			this.items.AddRange(segment.items);
			this.autoConvert = segment.autoConvert;
			this.autoConvertLocked = segment.autoConvertLocked;
			this.maximumLength = segment.maximumLength;
			this.minimumLength = segment.minimumLength;
		}
	}
}
