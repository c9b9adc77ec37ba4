/*
 * Masked-input text buffer built from an ordered list of segments: the visible text is the joined
 * text of all segments, or, in plain-text mode, an alternate display text or a cached string. The
 * selection is kept as two CharPosition values (segment index plus offset within that segment),
 * and _select pushes it down into every segment so each one knows its own selected range. Edits
 * (SetText, Insert, TypeText, Remove, Clear) are passed to the segments that EditableSegmentFilter
 * accepts, spilling leftover characters into later segments, and then the caret is placed again
 * through SetSelection. Any change to the segment list runs OnSegmentsChanged, which switches
 * plain-text mode on when the list is empty, applies the prompt and conversion settings to new
 * segments, and resets the selection. CreateState and RestoreState take and restore a snapshot of
 * the fields together with each segment's own state.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

#pragma warning disable

/// <summary>
/// Text buffer for inputting masked data
/// </summary>
internal class SegmentedText2 : OperationTarget, ISnapable, IText, AlternateTextDocument
{
	#region 字段

	/// <summary>
	/// Created lazily by the Segments getter, which also attaches OnSegmentsChanged; go through
	/// that property so the handler is always attached.
	/// </summary>
	private NotifyCollection<ISegment> _segmentList;
	private char _promptChar = '_';
	private bool _autoConvert = true;
	private bool _usePromptAsText = true;
	/// <summary>
	/// Written only through the IsCaretCollapsed setter and read only by its getter.
	/// </summary>
	private bool _isSelectedNonSegment;
	private bool _alternateView;
	private AlternateText _alternateText;
	/// <summary>
	/// (-1, 0) is the caret position used in plain-text mode; it is not CharPosition.Empty, because
	/// IsEmpty also needs the offset to be -1.
	/// </summary>
	private CharPosition _selStart = new CharPosition(-1, 0);
	private CharPosition _selEnd = new CharPosition(-1, 0);
	/// <summary>
	/// Serves as the text in plain-text mode when no alternate text is active; it is emptied on
	/// every segment-list change and by Clear when there are no segments, and RestoreState refills
	/// it from a snapshot.
	/// </summary>
	private string _textCache = string.Empty;

	/// <summary>
	/// Its Matches result decides which segments count as editable for Status, HasSegmentInput,
	/// GetSelectedText, SetTextInSegments, InsertIntoSegments and Remove.
	/// </summary>
	public static ISegmentFilter EditableSegmentFilter = new CompositeRule(new TypeMatchRule(typeof(LiteralSegment), false), new NullSegmentFilter(), true);
	/// <summary>
	/// Used by IText.SetSelection, and by CharPosition.FromOffset whenever a caller passes no
	/// policy, to decide which segment an offset on a boundary between segments falls into.
	/// </summary>
	public static ISegmentBoundaryPolicy BoundaryPolicy = new SegmentBoundaryPolicy(new TypeMatchRule(typeof(LiteralSegment), false), true, true);
	/// <summary>
	/// Wraps the editable filter as a Predicate so it can be passed to Segments.FindIndex.
	/// </summary>
	public static Predicate<ISegment> IsFocusableSegment = segment => EditableSegmentFilter.Matches(segment);
	public static ISegmentFilter ProtectedSegmentFilter = new DefaultRule();
	public static Predicate<ISegment> ProtectedSegmentPredicate = segment => ProtectedSegmentFilter.Matches(segment);
	public static ISegmentFilter ControlSegmentFilter = new ControlSegmentFilter();
	public static Predicate<ISegment> ControlSegmentPredicate = segment => ControlSegmentFilter.Matches(segment);

	#endregion

	#region 属性

	public NotifyCollection<ISegment> Segments
	{
		get
		{
			// The first read builds the collection and subscribes to its changes.
			if (_segmentList == null)
			{
				_segmentList = new NotifyCollection<ISegment>();
				_segmentList.CollectionChanged += OnSegmentsChanged;
			}
			return _segmentList;
		}
	}

	/// <summary>
	/// Get the data length.
	/// </summary>
	/// <value>data length</value>
	public int Length
	{
		get
		{
			// In segmented mode Text joins every segment's text again on each read, so every call
			// to Length pays that cost.
			if (Text != null)
			{
				return Text.Length;
			}
			return 0;
		}
	}

	/// <summary>
	/// Get the input status of whole data
	/// </summary>
	/// <value>
	/// <para>SegmentStatus.Empty-If no segment or all segments are of Empty status</para>
	/// <para>SegmentStatus.Part-If all segments are empty or full or part, and at least one part segment</para>
	/// <para>SegmentStatus.Full-If all segments are full status</para>
	/// </value>
	public SegmentStatus Status
	{
		get
		{
			// With no segments at all the status is Empty.
			if (!HasSegments)
			{
				return SegmentStatus.Empty;
			}

			//判断是否所有的有效segment都为empty
			bool isEmpty = true;
			bool isFull = true;
			// Only editable segments are counted. If segments exist but none of them is editable,
			// both flags stay true and Full is returned, because isFull is tested first. Example:
			// editable statuses Empty and Full give Part.
			for (int i = 0; i < Segments.Count; i++)
			{
				ISegment segment = Segments[i];
				if (EditableSegmentFilter.Matches(segment))
				{
					if (segment.Status != SegmentStatus.Empty)
					{
						isEmpty = false;
					}
					if (segment.Status != SegmentStatus.Full)
					{
						isFull = false;
					}
				}
			}

			//如果所有segment都为full，则返回full
			if (isFull)
			{
				return SegmentStatus.Full;
			}
			//如果所有segment都为empty，则返回empty
			else if (isEmpty)
			{
				return SegmentStatus.Empty;
			}
			//否则，返回part
			return SegmentStatus.Part;
		}
	}

	/// <summary>
	/// Get whether any editable segment holds input.
	/// </summary>
	public bool HasSegmentInput
	{
		get
		{
			if (!HasSegments)
			{
				return false;
			}

			for (int i = 0; i < Segments.Count; i++)
			{
				ISegment segment = Segments[i];
				if (EditableSegmentFilter.Matches(segment))
				{
					// A Part segment always counts as input. A Full segment counts only when it
					// has a required minimum or actual characters, so a zero-length Full segment
					// with MinimumLength 0 does not count.
					if (segment.Status == SegmentStatus.Part)
					{
						return true;
					}
					else if (segment.Status == SegmentStatus.Full)
					{
						if (segment.MinimumLength > 0 || segment.Length > 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Gets or sets the character used to represent "blank" text in masked segment.
	/// </summary>
	/// <value>The character used to represent "blank" text in masked segment.</value>
	public virtual char PromptChar
	{
		get
		{
			return _promptChar;
		}
		set
		{
			// A null character is replaced by a space before it is stored and copied to every
			// current segment; segments added later get it through ApplySegmentSettings.
			if (value == '\0')
			{
				value = ' ';
			}
			_promptChar = value;
			//修改分段的prompt char值
			foreach (ISegment segment in Segments)
			{
				segment.PromptChar = value;
			}
		}
	}

	/// <summary>
	/// 获取或设置是否对输入值进行数据类型转换
	/// </summary>
	/// <value>Whether to auto convert data types</value>
	public bool AutoConvert
	{
		get
		{
			return _autoConvert;
		}
		set
		{
			// Pushed to all current segments; segments added later pick it up in
			// ApplySegmentSettings.
			_autoConvert = value;
			foreach (ISegment segment in Segments)
			{
				segment.AutoConvert = value;
			}
		}
	}

	/// <summary>
	/// 是否按纯文本处理
	/// </summary>
	/// <value>whether the text is handled as plain text</value>
	/// <remarks>
	/// IsPlainTextMode is true-the text is handled as a whole,
	/// false-the text is handled by its segments.
	/// </remarks>
	public virtual bool IsPlainTextMode
	{
		get
		{
			// Active alternate text forces plain-text mode. Otherwise the flag is the one
			// OnSegmentsChanged sets to true exactly when the list is empty.
			if (IsAlternateTextActive)
			{
				return true;
			}
			return _usePromptAsText;
		}
		protected set
		{
			if (value != _usePromptAsText)
			{
				_usePromptAsText = value;
			}
		}
	}

	/// <summary>
	/// 分段列表中是否存在有分段
	/// </summary>
	/// <value>whether exist valid segment</value>
	protected virtual bool HasSegments
	{
		get
		{
			return Segments.Count > 0;
		}
	}

	/// <summary>
	/// Whether there is only cursor position and no text is selected.
	/// </summary>
	public bool IsCaretCollapsed
	{
		get
		{
			// Both conditions are needed: the positions must be equal and a caller must have set
			// the flag. InsertIntoSegments reads this to choose its backspace-style path.
			return SelectionStart == SelectionEnd && _isSelectedNonSegment;
		}
		set
		{
			_isSelectedNonSegment = value;
		}
	}


	/// <summary>
	/// Gets the requested default selection.
	/// </summary>
	/// <value>return the desired default selection</value>
	public virtual CharPosition DefaultSelection
	{
		get
		{
			if (HasSegments)
			{
				// The caret goes to the start of the first focusable segment. If there is none it
				// falls back to (0, 0), and with no segments it uses the plain-text position (-1,
				// 0).
				int index = Segments.FindIndex(0, IsFocusableSegment);
				if (index != -1)
				{
					return new CharPosition(index, 0);
				}
				return new CharPosition(0, 0);
			}

			return new CharPosition(-1, 0);
		}
	}

	#endregion

	#region 方法

	/// <summary>
	/// copys segments' text
	/// </summary>
	/// <param name="excludeLiteral">Whether to leave the literal segments out of the returned text.</param>
	/// <returns>The text of segments</returns>
	public virtual string GetSelectedText(bool excludeLiteral)
	{
		return GetSelectedText(excludeLiteral, false);
	}

	/// <summary>
	/// copys segments' text
	/// </summary>
	/// <param name="excludeLiteral">Whether to leave the literal segments out of the returned text.</param>
	/// <param name="forCopy">Whether for copy.</param>
	/// <returns>The text of segments</returns>
	public virtual string GetSelectedText(bool excludeLiteral, bool forCopy)
	{
		if (SelectionStart == SelectionEnd)
		{
			return string.Empty;
		}

		//处理纯文本
		if (IsPlainTextMode)
		{
			int start, length;
			// Plain mode uses only the offsets, in whichever order they come. Example: start
			// offset 5 and end offset 2 give Text.Substring(2, 3).
			if (SelectionStart.Offset > SelectionEnd.Offset)
			{
				start = SelectionEnd.Offset;
			}
			else
			{
				start = SelectionStart.Offset;
			}
			length = Math.Abs(SelectionStart.Offset - SelectionEnd.Offset);
			return Text.Substring(start, length);
		}

		//处理非纯文本
		StringBuilder sb = new StringBuilder();
		// Depends on _select having set a range in every segment; segments outside the selection
		// hold an empty range and add nothing.
		foreach (ISegment segment in Segments)
		{
			// Each segment's own selected text is joined; with excludeLiteral the literal segments
			// are left out.
			if (!excludeLiteral || EditableSegmentFilter.Matches(segment))
			{
				sb.Append(segment.SelectedText);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// 选择默认的起止位置（通常是选择第一个有效的位置）
	/// </summary>
	internal void ResetSelection()
	{
		// Both ends get the same position, so the result is a collapsed caret.
		CharPosition pos = IsPlainTextMode ? new CharPosition(-1, 0) : DefaultSelection;
		SetSelection(pos, pos);
	}

	/// <summary>
	/// re-select the segent when the segments list changed.
	/// </summary>
	/// <param name="sender">An object that contain the event data.</param>
	/// <param name="e">The event data.</param>
	protected virtual void OnSegmentsChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// Plain-text mode is tied to the list being empty, and the cache is cleared on every kind
		// of change, including removals and resets.
		_usePromptAsText = !(this.HasSegments);
		_textCache = string.Empty;
		if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
		{
			if (e.NewItems != null && e.NewItems.Count > 0)
			{
				// When the first new item is itself a list, as happens when a batch is added as
				// one item, that list's elements are the ones configured.
				if (e.NewItems[0] is System.Collections.IList)
				{
					foreach (ISegment segment in e.NewItems[0] as System.Collections.IList)
					{
						ApplySegmentSettings(segment);
					}
				}
				else
				{
					foreach (ISegment segment in e.NewItems)
					{
						ApplySegmentSettings(segment);
					}
				}
			}
		}
		// Runs for every action, so a selection never keeps a segment index that is out of date
		// after the list changes.
		ResetSelection();
	}
	#endregion

	#region 方法-处理分段

	/// <summary>
	/// 初始化文本输入段.
	/// </summary>
	/// <param name="segment">A text input segment.</param>
	protected virtual void ApplySegmentSettings(ISegment segment)
	{
		segment.AutoConvert = this.AutoConvert;
		segment.PromptChar = this.PromptChar;
	}

	#endregion

	#region IText Members

	int IText.SelectionStart
	{
		get
		{
			// Turns the segment-based position into a flat offset into Text; ToOffset returns -1
			// when the position does not map.
			return CharPosition.ToOffset(SelectionStart, this);
		}
	}

	int IText.SelectionEnd
	{
		get
		{
			return CharPosition.ToOffset(SelectionEnd, this);
		}
	}

	public CharPosition SelectionStart
	{
		get
		{
			return _selStart;
		}
	}

	public CharPosition SelectionEnd
	{
		get
		{
			return _selEnd;
		}
	}

	/// <summary>
	/// get the SelectedText.
	/// </summary>
	public string SelectedText
	{
		get
		{
			return GetSelectedText(false);
		}
	}

	public string PlainText
	{
		get
		{
			return _textCache;
		}
	}

	/// <summary>
	/// Gets the data.
	/// </summary>
	public virtual string Text
	{
		get
		{
			// Plain mode shows the alternate display text when it is active, and otherwise the
			// cached string; segmented mode joins the segments' texts.
			if (IsPlainTextMode)
			{
				if (IsAlternateTextActive)
					return _alternateText.DisplayText;

				return _textCache;
			}
			else
			{
				StringBuilder sb = new StringBuilder();

				for (int i = 0; i < Segments.Count; i++)
				{
					sb.Append(Segments[i].Text);
				}
				return sb.ToString();
			}
		}
	}

	void IText.SetSelection(int start, int end)
	{
		// Flat offsets are mapped with BoundaryPolicy. An offset outside 0..Text.Length becomes
		// CharPosition.Empty, which _select then moves to (0, 0).
		SetSelection(CharPosition.FromOffset(start, this, BoundaryPolicy), CharPosition.FromOffset(end, this, BoundaryPolicy));
	}

	public void SetSelection(CharPosition selStart, CharPosition selEnd)
	{
		SetSelection(selStart, selEnd, true);
	}

	public void SetSelection(CharPosition selStart, CharPosition selEnd, bool adjust)
	{
		// In plain mode the positions are stored exactly as given: no clamping, no adjustment, and
		// no segment is touched.
		if (IsPlainTextMode)
		{
			if (this.SelectionStart != selStart || this.SelectionEnd != selEnd)
			{
				_selStart = selStart;
				_selEnd = selEnd;
			}
			return;
		}
		//选择指定范围的内容
		_select(selStart, selEnd);

		// TextPositionHelper.GetAdjustedSelection can move each end to another position; the
		// segments are reselected only if either end actually moved.
		if (adjust)
		{
			//检测光标位置合法性
			selStart = TextPositionHelper.GetAdjustedSelection(this, _selStart);
			selEnd = TextPositionHelper.GetAdjustedSelection(this, _selEnd);

			//如果选择范围有变化，则重新选择
			if (selStart != _selStart || selEnd != _selEnd)
			{
				_select(selStart, selEnd);
			}
		}
	}

	private void _select(CharPosition start, CharPosition end)
	{
		// With no segments nothing is stored, so the previous selection stays as it was.
		if (this.Segments.Count <= 0)
		{
			return;
		}

		//校正选择位置实参为正确值
		if (start.IsEmpty)
		{
			// An empty position stands for the start of the first segment.
			start = new CharPosition(0, 0);
		}
		if (end.IsEmpty)
		{
			end = new CharPosition(0, 0);
		}
		// Each offset is clamped to the length of its own segment. Example: offset 7 in a segment
		// of length 4 becomes 4.
		start.Offset = Math.Min(start.Offset, this.Segments[start.SegmentIndex].Length);
		end.Offset = Math.Min(end.Offset, this.Segments[end.SegmentIndex].Length);

		//保存选择片段
		_selStart = start;
		_selEnd = end;

		//设置段中的选择位置
		for (int i = 0; i < this.Segments.Count; i++)
		{
			ISegment segment = this.Segments[i];
			// Forward selection: segments before the start are collapsed at 0, the start segment
			// runs from its offset to its end, middle segments are fully selected, the end segment
			// runs from 0 to its offset, and later ones are collapsed. Example: start (1,2), end
			// (3,1), all lengths 4, gives (0,0), (2,4), (0,4), (0,1).
			if (start <= end)
			{
				if (i < start.SegmentIndex)
				{
					segment.SetSelection(0, 0);
				}
				else if (i == start.SegmentIndex && i == end.SegmentIndex)
				{
					segment.SetSelection(start.Offset, end.Offset);
				}
				else if (i == start.SegmentIndex)
				{
					segment.SetSelection(start.Offset, this.Segments[i].Length);
				}
				else if (i == end.SegmentIndex)
				{
					segment.SetSelection(0, end.Offset);
				}
				else if (i > end.SegmentIndex)
				{
					segment.SetSelection(0, 0);
				}
				else
				{
					segment.SetSelection(0, this.Segments[i].Length);
				}
			}
			else
			{
				// Backward selection writes each segment's range end first, so the direction is
				// kept inside the segments: the start segment gets (offset, 0), the end segment
				// gets (length, offset), and middle segments get (length, 0).
				if (i < end.SegmentIndex)
				{
					segment.SetSelection(0, 0);
				}
				else if (i == start.SegmentIndex && i == end.SegmentIndex)
				{
					segment.SetSelection(start.Offset, end.Offset);
				}
				else if (i == end.SegmentIndex)
				{
					segment.SetSelection(this.Segments[i].Length, end.Offset);
				}
				else if (i == start.SegmentIndex)
				{
					segment.SetSelection(start.Offset, 0);
				}
				else if (i > start.SegmentIndex)
				{
					segment.SetSelection(0, 0);
				}
				else
				{
					segment.SetSelection(this.Segments[i].Length, 0);
				}
			}
		}
	}

	/// <summary>
	/// 将选择位置校正到有效范围内
	/// </summary>
	public void ClampSelection()
	{
		// These are struct copies, so changing their Offset does not touch the stored selection
		// until SetSelection is called.
		CharPosition start = SelectionStart;
		CharPosition end = SelectionEnd;
		if (IsPlainTextMode)
		{
			// Any segment index in plain mode is left over from segmented mode, so the selection
			// is reset instead of clamped.
			if (start.SegmentIndex != -1 || end.SegmentIndex != -1
				)
			{
				ResetSelection();
			}
			else
			{
				int length = Length;
				start.Offset = Math.Min(start.Offset, length);
				end.Offset = Math.Min(end.Offset, length);
			}

		}
		else
		{
			//如果选择的直接范围无效，则恢复默认选择
			if (start.SegmentIndex < 0 || start.SegmentIndex >= Segments.Count ||
				end.SegmentIndex < 0 || end.SegmentIndex >= Segments.Count)
			{
				ResetSelection();
			}
			else
			{
				//调整选择位置
				start.Offset = Math.Min(start.Offset, Segments[start.SegmentIndex].Length);
				end.Offset = Math.Min(end.Offset, Segments[end.SegmentIndex].Length);
			}
		}

		if (start != SelectionStart || end != SelectionEnd)
		{
			SetSelection(start, end);
		}
	}

	public virtual OperationResult SetText(ref string text)
	{
		// With no segments the call succeeds but nothing is stored; _textCache is not set from
		// here.
		if (!HasSegments)
		{
			return OperationResult.Success;
		}
		if (text == null || text.Length == 0)
		{
			Clear();
			return OperationResult.Success;
		}
		//首次设置需允许segment改变内容到匹配
		OperationResult retVal = SetTextInSegments(0, ref text, true);

		//检查数据是否成功处理
		if (text != null && text.Length > 0)
		{
			//检查是否还有剩余处理
			retVal |= OperationResult.Fail;
		}

		//选择当前合法的可选择段
		ResetSelection();
		return retVal;
	}

	/// <summary>
	/// 设置指定位置的文本.
	/// </summary>
	/// <param name="index">The index of text input segment.</param>
	/// <param name="text">需插入的文本</param>
	/// <param name="isReset">Specifies whether strict rule forced to input character in this process.</param>
	protected virtual OperationResult SetTextInSegments(int index, ref string text, bool isReset)
	{
		// buff keeps the original input so the loop further down can hand the characters out again
		// in a different split.
		string buff = text;
		int scrollNeed = 0;
		int totalLength = 0;

		//找到输入段
		ISegment segment = this.Segments[index];
		// Non-editable segments are skipped only when not resetting; if no editable segment is
		// left, the call fails.
		while (!EditableSegmentFilter.Matches(segment) && !isReset)
		{
			index++;
			if (index >= this.Segments.Count)
			{
				return OperationResult.Fail;
			}
			segment = this.Segments[index];
		}

		//处理当前segment
		OperationResult retVal = segment.SetText(ref text);
		if (retVal != OperationResult.Success)//失败
		{
			return OperationResult.Fail;
		}

		//计算实际输入的字符个数
		scrollNeed = buff.Length - text.Length;
		totalLength = segment.CurrentLength;

		//检查是否还有后续segment
		int nextIndex = Segments.FindIndex(index + 1, IsFocusableSegment);
		// Stop at the last segment, or, outside reset mode, when no later focusable segment
		// exists; any leftover text stays in text for the caller.
		if ((nextIndex == -1 && !isReset) || index == Segments.Count - 1)
		{
			return OperationResult.Success;
		}

		//检查剩余文本
		if (text == string.Empty)
		{
			for (int i = index + 1; i < Segments.Count; i++)
			{
				Segments[i].Clear();
			}
			return OperationResult.Success;
		}

		//检查是否可以在下一段输入剩余字符
		retVal = SetTextInSegments(index + 1, ref text, isReset);
		if (retVal == OperationResult.Success)
		{
			return OperationResult.Success;
		}

		//检查是否有多余
		for (int i = 1; i <= scrollNeed; i++)
		{
			text = buff.Substring(0, scrollNeed - i);
			retVal = segment.SetText(ref text);
			if (segment.CurrentLength < segment.MinimumLength)
			{
				return OperationResult.Fail;
			}
			if (retVal == OperationResult.Success && totalLength != segment.CurrentLength)
			{
				totalLength = segment.CurrentLength;
				text += buff.Substring(scrollNeed - i);
				retVal = SetTextInSegments(index + 1, ref text, isReset);
				if (retVal == OperationResult.Success)
				{
					return OperationResult.Success;
				}
			}

		}

		//返回处理完毕
		return OperationResult.Fail;

	}

	/// <summary>
	/// 转换段中字符格式.
	/// </summary>
	/// <param name="text">需转换的字符串</param>
	/// <param name="overwrite">Whether is overwriting it</param>
	/// <param name="checkBackup">Whether the selected range is considered a range.</param>
	/// <return>处理后的结果</return>
	protected virtual OperationResult InsertIntoSegments(ref string text, bool overwrite, bool checkBackup)
	{
		// The two ends are put in document order, whichever way the selection was made.
		CharPosition start = SelectionStart < SelectionEnd ? SelectionStart : SelectionEnd;
		CharPosition end = SelectionStart < SelectionEnd ? SelectionEnd : SelectionStart;
		CharPosition pos = start;
		OperationResult retVal = OperationResult.Success;
		string buffer = text;
		// Backspace-style typing is used only for a collapsed caret in insert mode, and only in
		// the first editable segment reached, while text is still unchanged.
		bool backSpace = this.IsCaretCollapsed && !overwrite;
		CharPosition lastValidPosition = TextPositionHelper.GetLastPosition(this, true, true);
		bool unprocessedInput = false;
		// The input counts as unprocessed when the caret is past the last valid position, or at it
		// with that segment already at MaximumLength. Example: last position (3,4) with segment 3
		// MaximumLength 4.
		if (pos == lastValidPosition)
		{
			if (pos.Offset == this.Segments[lastValidPosition.SegmentIndex].MaximumLength)
			{
				unprocessedInput = true;
			}
		}
		else if (pos > lastValidPosition)
		{
			unprocessedInput = true;
		}
		for (int i = pos.SegmentIndex; i < Segments.Count; i++)
		{
			ISegment segment = Segments[i];
			// Every segment after the one holding the start is entered at offset 0.
			if (i > start.SegmentIndex)
			{
				pos = new CharPosition(i, 0);
			}
			if (!EditableSegmentFilter.Matches(segment))
			{
				// Non-editable segments are offered the text only when checkBackup is set; in
				// either case the caret passes to their end.
				if (checkBackup)
				{
					retVal |= segment.SetText(ref text);
				}
				pos.Offset = segment.CurrentLength;
			}
			else
			{
				OperationResult result = OperationResult.Success;
				if (backSpace && text == buffer)
				{
					// The segment's range is set from the index that
					// StringCursor.SkipEditTextSegment computes, starting one past the caret, back
					// to the caret, and TypeText then overwrites that range.
					int index = pos.Offset + 1;
					StringCursor.SkipEditTextSegment(segment.Text, ref index, false);
					segment.SetSelection(index, pos.Offset);
					result = segment.TypeText(ref text);
				}
				else if (overwrite)
				{
					result = segment.TypeText(ref text);
				}
				else
				{
					result = segment.Insert(ref text);
				}
				// On failure, overwrite mode also removes the segment's selection; the run is
				// marked HasInvalid and stops with the caret at the segment's selection end.
				if ((result & OperationResult.Fail) == OperationResult.Fail)//失败退出
				{
					if (overwrite)
					{
						result |= segment.Remove();
					}
					retVal |= OperationResult.HasInvalid;
					pos.Offset = segment.SelectionEnd;
					break;
				}
				retVal |= result;

				pos.Offset = segment.SelectionEnd;//记录终止位置
			}

			//如果遇到段不足表示不需要继续处理
			if (string.IsNullOrEmpty(text) || pos.Offset < segment.MinimumLength || pos.Offset < segment.Length)
			{
				break;
			}
		}

		// Any remaining text goes into the last valid segment one character at a time, as long as
		// the caret there is between its minimum and maximum length.
		if ((!string.IsNullOrEmpty(text)) && start <= lastValidPosition)
		{
			if (pos.SegmentIndex >= lastValidPosition.SegmentIndex)
			{
				ISegment lastSegment = this.Segments[lastValidPosition.SegmentIndex];
				pos.SegmentIndex = lastValidPosition.SegmentIndex;
				pos.Offset = lastSegment.SelectionEnd;
				if (pos.Offset >= lastSegment.MinimumLength && pos.Offset < lastSegment.MaximumLength)
				{
					string buff = text;
					string temp = string.Empty;
					bool isChanged = false;
					while (!string.IsNullOrEmpty(buff))
					{
						OperationResult subRetVal = OperationResult.Success;
						if (overwrite)
						{
							subRetVal = lastSegment.TypeText(ref buff);
						}
						else
						{
							subRetVal = lastSegment.Insert(ref buff);
						}
						if (!isChanged && (subRetVal & OperationResult.Fail) != OperationResult.Fail)
						{
							isChanged = true;
						}
						// Each character the segment refused is moved into temp and dropped from
						// buff, so buff gets shorter on every pass and the loop ends. temp
						// replaces text only if at least one step did not fail.
						if (!string.IsNullOrEmpty(buff))
						{
							temp += buff[0];
							buff = buff.Substring(1);
						}
					}
					if (isChanged)
					{
						text = temp;
					}
					pos.Offset = lastSegment.SelectionEnd;

				}
			}
		}

		//检查是否有变化
		if (buffer != string.Empty && text == buffer)//无变化表示输入发生失败
		{
			retVal |= OperationResult.Fail;
			if (unprocessedInput)
			{
				retVal |= OperationResult.HasUnprocessedInput;
			}
			else
			{
				retVal |= OperationResult.HasInvalid;
			}
			return retVal;
		}

		// Content selected in segments after the one where the caret landed is removed. Example: a
		// selection over segments 1 to 3 with typing ending in segment 1 calls Remove on segments
		// 2 and 3.
		if (pos.SegmentIndex < end.SegmentIndex)
		{
			for (int i = pos.SegmentIndex + 1; i <= end.SegmentIndex; i++)
			{
				retVal |= Segments[i].Remove();
			}
		}

		ISegment segmengt = Segments[pos.SegmentIndex];
		// An editable segment that is complete (caret at the end of its text and IsOver true)
		// moves the caret to the start of the next focusable segment, unless it is already at or
		// past the last valid segment.
		if (pos.SegmentIndex < lastValidPosition.SegmentIndex && EditableSegmentFilter.Matches(segmengt) && pos.Offset >= segmengt.Text.Length && segmengt.IsOver)
		{
			int next = Segments.FindIndex(pos.SegmentIndex + 1, IsFocusableSegment);
			if (next != -1)
			{
				pos = new CharPosition(next, 0);
			}
		}


		//检查截断是否因未处理而引起,此时需要发出警报通知
		if (!string.IsNullOrEmpty(text))
		{
			// Text still left over is flagged as unprocessed when the caret sits at or beyond the
			// last valid position in a full segment, and as invalid otherwise.
			if (pos >= lastValidPosition && Segments[pos.SegmentIndex].MaximumLength <= pos.Offset)
			{
				retVal |= OperationResult.HasUnprocessedInput;
			}
			else
			{
				retVal |= OperationResult.HasInvalid;
			}
		}

		//调整结束位置为可选择段上
		SetSelection(pos, pos);
		return retVal;
	}

	/// <summary>
	/// Insert new text to the specified position.
	/// </summary>
	/// <param name="text">The text to insert.</param>
	/// <returns>this insert result.</returns>
	public virtual OperationResult Insert(ref string text)
	{
		// Alternate text is dropped before the empty-input check, so even an empty insert takes
		// the document out of alternate view.
		if (IsAlternateTextActive)
		{
			ClearAlternateText();
		}
		if (string.IsNullOrEmpty(text))
		{
			return OperationResult.Success;
		}
		if (!HasSegments)
		{
			return OperationResult.Success;
		}
		return InsertIntoSegments(ref text, false, false);
	}

	/// <summary>
	/// Overwrite new text to the specified position.
	/// </summary>
	/// <param name="text">The text to overwrite.</param>
	/// <returns>this overwrite result.</returns>
	public virtual OperationResult TypeText(ref string text)
	{
		return this.TypeText(ref text, false);
	}

	/// <summary>
	/// Overwrite new text to the specified position.
	/// </summary>
	/// <param name="text">The text to overwrite.</param>
	/// <param name="checkBackup">Whether the selected range is considered a range</param>
	/// <returns>this overwrite result.</returns>
	public virtual OperationResult TypeText(ref string text, bool checkBackup)
	{
		if (IsAlternateTextActive)
		{
			ClearAlternateText();
		}
		// Only null returns early; an empty string still goes to InsertIntoSegments, which does
		// not report failure for empty input.
		if (text == null)
		{
			return OperationResult.Success;
		}
		if (!HasSegments)
		{
			return OperationResult.Success;
		}
		return InsertIntoSegments(ref text, true, checkBackup);
	}

	public virtual OperationResult Remove()
	{
		// A collapsed selection removes nothing and leaves alternate text in place.
		if (SelectionStart == SelectionEnd)
		{
			return OperationResult.Success;
		}
		if (IsAlternateTextActive)
		{
			// While alternate text is active, Remove only turns it off and leaves the segment
			// contents as they are.
			ClearAlternateText();
			return OperationResult.Success;
		}
		if (!HasSegments)
		{
			return OperationResult.Success;
		}

		OperationResult retVal = OperationResult.Success;
		//排序
		CharPosition start = SelectionStart < SelectionEnd ? SelectionStart : SelectionEnd;
		CharPosition end = SelectionStart < SelectionEnd ? SelectionEnd : SelectionStart;
		int focus = -1;
		bool isValid = false;

		// Every segment in the range gets Remove, literal ones included. focus is the first
		// editable segment in the range; isValid needs an editable segment with its own non-empty
		// selection, or an empty one with a required minimum.
		for (int i = start.SegmentIndex; i <= end.SegmentIndex; i++)
		{
			ISegment segment = Segments[i];
			if (EditableSegmentFilter.Matches(segment))
			{
				if (focus == -1)
				{
					focus = i;
				}
				if ((segment.SelectionStart != segment.SelectionEnd) || (segment.Length == 0 && segment.MinimumLength != 0))
				{
					isValid = true;
				}
			}
			retVal |= segment.Remove();
		}

		if (!isValid || focus == -1)
		{
			// Fail is returned after the segments' Remove calls have already run, and the
			// selection is then left unchanged.
			return OperationResult.Fail;
		}
		else
		{
			// The caret goes to the lower end of the focus segment's range as it stands after
			// removal.
			int index = Math.Min(Segments[focus].SelectionStart, Segments[focus].SelectionEnd);
			SetSelection(new CharPosition(focus, index), new CharPosition(focus, index));
		}
		return retVal;
	}

	public virtual void Clear()
	{
		// Without segments only the plain-text cache is emptied; in either case the selection is
		// reset afterwards.
		if (!this.HasSegments)
		{
			_textCache = string.Empty;
			ResetSelection();
			return;
		}
		for (int i = 0; i < Segments.Count; i++)
		{
			ISegment segment = Segments[i];
			segment.Clear();
		}
		ResetSelection();
	}

	public virtual object CreateState()
	{
		return new SegmentedTextState(this);
	}

	/// <summary>
	/// Snapshot calls are the same as CreateState and RestoreState.
	/// </summary>
	public object CreateSnapshot() => CreateState();
	public void RestoreSnapshot(object snapshot) => RestoreState(snapshot);

	public virtual void RestoreState(object snapShot)
	{
		if (snapShot == null)
			return;

		//恢复状态
		SegmentedTextState data = snapShot as SegmentedTextState;
		// Anything that is not a SegmentedTextState is ignored.
		if (data != null)
		{
			// Fields are written directly rather than through their setters, so the prompt
			// character and conversion setting are not pushed to the segments again and
			// OnSegmentsChanged does not run; the segment list itself is not changed.
			_textCache = data.plainText;

			this._selStart = data.selectionStartPosition;
			this._selEnd = data.selectionEndPosition;
			this._autoConvert = data.autoConvertEnabled;
			this._usePromptAsText = data.isEmptyState;
			this._promptChar = data.promptChar;
			this._alternateView = data.alternateTextEnabled;
			this._alternateText = data.alternateTextValue;

			if (data.segmentStates != null)
			{
				//处理分段状态
				foreach (KeyValuePair<ISegment, AbstractSegment.SegmentState> entry in data.segmentStates)
				{
					// Each stored state goes back into the same segment object it was taken from,
					// because the dictionary keys are the segment references.
					entry.Key.RestoreState(entry.Value);
				}
			}
		}
	}
	#endregion

	#region AlternateTextDocument Members

	public bool IsAlternateTextActive
	{
		get
		{
			// Both the view flag and non-empty text from the alternate source are needed.
			return _alternateView && !string.IsNullOrEmpty(AlternateTextSource.Text);
		}
	}

	public AlternateText AlternateTextSource
	{
		get
		{
			return _alternateText;
		}
	}

	public virtual void SetAlternateText(AlternateText alternateText)
	{
		if (alternateText == null)
		{
			throw new ArgumentNullException("alternateText");
		}
		// The selection is reset only when alternate view turns on or a different instance is
		// given; passing the current instance again changes nothing.
		if (!_alternateView || !object.ReferenceEquals(_alternateText, alternateText))
		{
			_alternateView = true;
			_alternateText = alternateText;
			ResetSelection();
		}
	}

	public virtual void ClearAlternateText()
	{
		// The selection is reset only if the view was on, but the stored alternate text is always
		// dropped.
		if (_alternateView)
		{
			_alternateView = false;
			ResetSelection();
		}
		_alternateText = null;
	}

	#endregion

	/// <summary>
	/// Holds a copy of the document's fields and a state object for each segment, for RestoreState
	/// to use.
	/// </summary>
	protected internal class SegmentedTextState
	{
		public Dictionary<ISegment, AbstractSegment.SegmentState> segmentStates;
		public string plainText;
		public bool autoConvertEnabled;
		public bool isEmptyState;
		public char promptChar;
		public bool alternateTextEnabled;
		public AlternateText alternateTextValue;
		public CharPosition selectionStartPosition = CharPosition.Empty;
		public CharPosition selectionEndPosition = CharPosition.Empty;

		public SegmentedTextState(SegmentedText2 segments)
		{
			if (segments == null)
			{
				throw new ArgumentNullException("segments");
			}
			this.selectionStartPosition = segments._selStart;
			this.selectionEndPosition = segments._selEnd;
			plainText = segments._textCache;
			autoConvertEnabled = segments._autoConvert;
			isEmptyState = segments._usePromptAsText;
			promptChar = segments._promptChar;
			this.alternateTextEnabled = segments._alternateView;
			this.alternateTextValue = segments._alternateText;
			// With no segments, segmentStates stays null, and RestoreState checks for that.
			if (segments.Segments != null && segments.Segments.Count > 0)
			{
				segmentStates = new Dictionary<ISegment, AbstractSegment.SegmentState>();
				foreach (ISegment segment in segments.Segments)
				{
					// The `as` cast stores null for any segment state that is not an
					// AbstractSegment.SegmentState.
					segmentStates.Add(segment, segment.CreateState() as AbstractSegment.SegmentState);
				}
			}
		}
	}

}
