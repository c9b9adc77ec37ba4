/*
 * Holds a segment's typed characters in a buffer of at most MaximumLength characters. BlankChar
 * stands for unfilled positions, and each edit trims blanks from the end. Input passes through the
 * CharacterFilter's Check. SetText and SetValue replace the whole buffer through MatchInput.
 * Insert and PasteText splice accepted characters in at the caret through CollectFiltered and hand
 * unused input back through the ref argument. Text renders inner blanks as PromptChar, and Value
 * renders them as spaces.
 */
using System;
using System.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Windows.Text;
using GrapeCity.Windows.Text.Filters;

internal class MaskedSegment : AbstractSegment, ITextValueSetter
{
	/// <summary>
	/// A position holding no character. It can sit between real characters but is trimmed from the
	/// end of the buffer.
	/// </summary>
	public static readonly char BlankChar = '\0';
	private CharacterFilter characterFilter;
	private bool flagged;
	private char marker;

	protected StringBuilder buffer = new StringBuilder();

	private int minimumLength = 1;
	private int maximumLength = 65535;
	private bool autoConvertLocked = true;

	// 构造 MaskedSegment
	public MaskedSegment(int minLength, int maxLength, CharacterFilter filter)
	{
		// The arguments must satisfy 0 <= minLength <= maxLength <= 65535, and a filter is
		// required. Any violation throws before a field is set.
		if (minLength < 0)
		{
			throw new ArgumentOutOfRangeException("minLength", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", new object[]
	{
		"minLength", 
		minLength.ToString(), 
		0
	}));
		}
		if (maxLength < 0)
		{
			throw new ArgumentOutOfRangeException("maxLength", SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", new object[]
	{
		"maxLength", 
		maxLength.ToString(), 
		0
	}));
		}
		if (minLength > maxLength)
		{
			throw new ArgumentException(SR.GetString("FilterSegment.FilterSegment"));
		}
		if (maxLength > ushort.MaxValue)
		{
			throw new ArgumentOutOfRangeException("maxLength", SR.GetString("ArgumentOutOfRangeException.InvalidHighBoundArgument", new object[]
	{
		"maxLength", 
		maxLength.ToString(), 
		ushort.MaxValue
	}));
		}
		if (filter == null)
		{
			throw new ArgumentNullException("filter");
		}
		minimumLength = minLength;
		maximumLength = maxLength;
		this.characterFilter = filter;
	}

	// 获取或设置字段的最小长度

	public int MinimumBound
	{
		get { return this.minimumLength; }
		set
		{
			// The new value is checked against the current maximum, so to raise both bounds, raise
			// MaximumBound first.
			if (value < 0 || value > this.MaximumBound)
			{
				throw new ArgumentOutOfRangeException("MinLength", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", new object[]
		{
			"MinLength", 
			value.ToString(), 
			0,
			this.MaximumBound
		}));
			}
			if (this.minimumLength != value)
			{
				this.minimumLength = value;
			}
		}
	}

	// 获取或设置字段的最大长度
	public int MaximumBound
	{
		get { return this.maximumLength; }
		set
		{
			// Shrinking the maximum below the buffer length truncates the buffer, trims trailing
			// blanks and clamps the selection. Example: buffer "ABCDE" with MaximumBound set to 3
			// becomes "ABC".
			if (value < this.MinimumBound || value > ushort.MaxValue)
			{
				throw new ArgumentOutOfRangeException("MaxLength", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", new object[]
		{
			"MaxLength", 
			value.ToString(), 
			this.MinimumBound,
			ushort.MaxValue
		}));
			}
			if (this.maximumLength != value)
			{
				this.maximumLength = value;
				if (this.buffer.Length > value)
				{
					this.buffer = new StringBuilder(this.buffer.ToString().Substring(0, value).TrimEnd(BlankChar));
					var selectionStart = Math.Min(this.SelectionStart, this.Length);
					var selectionEnd = Math.Min(this.SelectionEnd, this.Length);
					this.Select(selectionStart, selectionEnd);
				}
			}
		}
	}

	public CharacterFilter CharacterFilter
	{
		get { return this.characterFilter; }
		set
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			// A different filter takes over the current AutoConvert value. The buffer is discarded
			// and the caret returns to 0.
			if (!ReferenceEquals(this.characterFilter, value))
			{
				value.AutoConvert = this.characterFilter.AutoConvert;
				this.characterFilter = value;
				this.buffer = new StringBuilder();
				this.Select(0, 0);
			}
		}
	}

	public override bool AutoConvert
	{
		get { return this.characterFilter.AutoConvert; }
		set
		{
			// The setting lives on the filter, and writes are ignored while AutoConvertLocked is
			// false.
			if (this.autoConvertLocked)
			{
				this.characterFilter.AutoConvert = value;
			}
		}
	}

	// 获取或设置一个值，该值指示用户是否能用 CAPS LOCK 键来转换字符
	public bool AutoConvertLocked
	{
		get { return this.autoConvertLocked; }
		set { this.autoConvertLocked = value; }
	}

	// 获取段的值
	public string Value
	{
		// Example: the buffer 'A', BlankChar, 'B', BlankChar gives "A B".
		get { return this.buffer.ToString().TrimEnd(BlankChar).Replace(BlankChar, ' '); }
	}

	internal bool Flagged
	{
		get { return this.flagged; }
		set { this.flagged = value; }
	}

	internal char Marker
	{
		get { return this.marker; }
		set
		{
			if (value != this.marker)
			{
				this.marker = value;
			}
		}
	}

	internal StringBuilder Buffer
	{
		get { return this.buffer; }
	}

	/// <summary>
	/// Null or empty input clears the segment. Otherwise reading continues while the result is
	/// shorter than MaximumLength. Accepted text is appended, and a prompt or blank character
	/// becomes BlankChar. At any other rejection, a result that has reached MinimumLength is kept.
	/// A shorter result clears the buffer and returns HasInvalid without trimming the input.
	/// Example: with MinimumLength 2, a rejection after "1" clears, while a rejection after "12"
	/// keeps "12".
	/// </summary>
	protected OperationResult MatchInput(ref string input, char prompt)
	{
		if (input == null || input.Length <= 0)
		{
			this.buffer = new StringBuilder();
			this.Select(0, 0);
			return OperationResult.Success;
		}
		var position = 0;
		var stringBuilder = new StringBuilder();
		while (position < input.Length && stringBuilder.Length < this.MaximumLength)
		{
			// Check advances position past whatever it examined, even when it returns no text.
			var text = this.CharacterFilter.Check(input, ref position);
			int length;
			if (text != null && (length = text.Length) > 0)
			{
				// A chunk from Check is appended whole or not at all. A chunk that would overflow
				// ends reading.
				if (stringBuilder.Length + length > this.MaximumLength)
				{
					break;
				}
				stringBuilder.Append(text);
			}
			else
			{
				if (input[position] == prompt || input[position] == BlankChar)
				{
					if (stringBuilder.Length + 1 <= this.MaximumLength)
					{
						stringBuilder.Append(BlankChar);
						position++;
						continue;
					}
				}
				if (stringBuilder.Length >= this.MinimumLength)
				{
					break;
				}
				this.buffer = new StringBuilder();
				this.Select(0, 0);
				return OperationResult.HasInvalid;
			}
		}
		// The read prefix is removed from input, and the caret goes to the end of the trimmed
		// buffer.
		input = input.Remove(0, position);
		this.buffer = new StringBuilder(stringBuilder.ToString().TrimEnd(BlankChar));
		this.Select(this.buffer.Length, this.buffer.Length);
		return OperationResult.Success;
	}

	internal bool IsActive()
	{
		// Marker counts as unset only when it is '\0'.
		if (this.Flagged || this.Marker != '\0')
		{
			return true;
		}
		return false;
	}

	// 获取片段的最小用户输入的长度。
	public override int MinimumLength
	{
		get { return this.minimumLength; }
	}

	// 获取片段的最大用户输入的长度。
	public override int MaximumLength
	{
		get { return this.maximumLength; }
	}

	// 获取当前用户输入的长度
	public override int CurrentLength
	{
		get { return this.buffer.Length; }
	}

	// 获取或设置一个值，该值表明指定字段用户输入的校验状态
	public override SegmentStatus Status
	{
		get
		{
			// Example with MinimumLength 3: an empty buffer is Empty, "12" is Part,
			// "1"+BlankChar+"3" is Part because of the inner blank, and "123" is Full.
			var length = this.buffer.Length;
			if (length < this.MinimumLength)
			{
				if (length != 0)
				{
					return SegmentStatus.Part;
				}
				return SegmentStatus.Empty;
			}
			else
			{
				if (this.buffer.ToString().IndexOf(BlankChar) >= 0)
				{
					return SegmentStatus.Part;
				}
				return SegmentStatus.Full;
			}
		}
	}

	// 段中所选字符
	public override string SelectedText()
	{
		var text = this.buffer.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			// The selection is clamped to the buffer and blanks are dropped. Example: buffer "AB"
			// with selection 1 to 5 gives length min(4, 1) = 1, so "B".
			var start = Math.Min(this.SelectionStart, this.SelectionEnd);
			var length = Math.Abs(this.SelectionStart - this.SelectionEnd);
			length = Math.Min(length, this.CurrentLength - start);
			if (length > 0)
			{
				text = text.Substring(start, length);
				var stringBuilder = new StringBuilder();
				for (var i = 0; i < text.Length; i++)
				{
					var c = text[i];
					if (c != BlankChar)
					{
						stringBuilder.Append(c);
					}
				}
				return stringBuilder.ToString();
			}
		}
		return string.Empty;
	}

	// 获取段（不包括分隔符）
	public override string Text
	{
		get
		{
			// Example: the buffer "1"+BlankChar+"3" with prompt '_', MinimumLength 5 and
			// ShowPromptChar on shows "1_3__".
			var text = this.buffer.ToString().TrimEnd(BlankChar).Replace(BlankChar, this.PromptChar);
			if (this.ShowPromptChar)
			{
				return text.PadRight(this.MinimumLength, this.PromptChar);
			}
			return text;
		}
	}

	// 执行设置文本的操作
	public override OperationResult SetText(ref string input)
	{
		return this.MatchInput(ref input, this.PromptChar);
	}

	// 用空格作为提示符设置段的值
	public OperationResult SetValue(ref string input)
	{
		// A space in the input counts as a blank, the same way Value renders blanks.
		return this.MatchInput(ref input, ' ');
	}

	// 将文本插入点的分段。
	public override OperationResult Insert(ref string text)
	{
		// Inserts at SelectionEnd and leaves any selection in place; PasteText deletes the
		// selection first.
		var caret = this.SelectionEnd;
		if (string.IsNullOrEmpty(text) || caret >= this.MaximumLength)
		{
			return OperationResult.Success;
		}
		var operationResult = OperationResult.Success;
		var consumed = 0;
		var hasInvalid = false;
		var accepted = this.CollectFiltered(ref text, out consumed, out hasInvalid);
		if (hasInvalid)
		{
			operationResult |= OperationResult.HasInvalid;
		}
		// If nothing was accepted at or past max(Text.Length, MinimumLength), the consumed
		// characters are dropped and the rest is returned. Inside the text this is a failure.
		if (string.IsNullOrEmpty(accepted))
		{
			if (caret >= Math.Max(this.Text.Length, this.MinimumLength))
			{
				text = text.Remove(0, consumed);
				return operationResult;
			}
			return OperationResult.Fail;
		}
		else
		{
			text = text.Remove(0, consumed);
			var stringBuilder = new StringBuilder(this.buffer.ToString());
			// Padding with blanks to MinimumLength lets the caret sit past the content. Example:
			// with MinimumLength 4, buffer "1", caret 3 and accepted "9", the result is "1", two
			// blanks and "9", with the caret at 4.
			stringBuilder = new StringBuilder(stringBuilder.ToString().PadRight(this.MinimumLength, BlankChar));
			stringBuilder.Insert(caret, accepted);
			var newText = stringBuilder.ToString();
			if (newText.Length > this.MaximumLength)
			{
				newText = newText.Substring(0, this.MaximumLength);
			}
			this.buffer = new StringBuilder(newText.TrimEnd(BlankChar));
			this.Select(caret + accepted.Length, caret + accepted.Length);
			return operationResult;
		}
	}

	/// <summary>
	/// Collects accepted text until the caret position plus the collected length reaches
	/// MaximumLength. On overflow, the excess is written back into input at consumed, so the
	/// caller's Remove(0, consumed) leaves it at the head. Example: with MaximumLength 5, caret 3
	/// and Check returning "123", "3" is put back into input and "12" is returned.
	/// </summary>
	protected virtual string CollectFiltered(ref string input, out int consumed, out bool hasInvalid)
	{
		consumed = 0;
		hasInvalid = false;
		if (string.IsNullOrEmpty(input))
		{
			return string.Empty;
		}
		var selectionEnd = this.SelectionEnd;
		var stringBuilder = new StringBuilder();
		while (consumed < input.Length)
		{
			var text = this.CharacterFilter.Check(input, ref consumed);

			if (!string.IsNullOrEmpty(text))
			{
				stringBuilder.Append(text);
				if (selectionEnd + stringBuilder.Length == this.MaximumLength)
				{
					break;
				}
				if (selectionEnd + stringBuilder.Length > this.MaximumLength)
				{
					var excess = stringBuilder.ToString().Substring(this.MaximumLength - selectionEnd);
					input = input.Insert(consumed, excess);
					stringBuilder = new StringBuilder(stringBuilder.ToString().Substring(0, this.MaximumLength - selectionEnd));
					break;
				}
			}
			else
			{
				var atTextEnd = selectionEnd >= this.buffer.Length;
				// A rejected character stops collection once the minimum is met at the end of the
				// text or the maximum is reached. Otherwise one more character is skipped and
				// hasInvalid is set.
				if ((selectionEnd + stringBuilder.Length >= this.MinimumLength && atTextEnd) || selectionEnd + stringBuilder.Length >= this.MaximumLength)
				{
					break;
				}
				hasInvalid = true;
				consumed++;
			}
		}

		return stringBuilder.ToString();
	}

	// 在当前指定位置移除一个段的一部分或是全部文本，并在当前指定位置插入一个字符串
	public override OperationResult PasteText(ref string input)
	{
		var operationResult = OperationResult.Success;
		// Inserts at the earlier end of the selection after Remove has deleted it.
		var selectionStart = (this.SelectionStart <= this.SelectionEnd) ? this.SelectionStart : this.SelectionEnd;
		operationResult |= this.Remove();
		if ((operationResult & OperationResult.Fail) == OperationResult.Fail)
		{
			return operationResult;
		}
		if (string.IsNullOrEmpty(input) || selectionStart >= this.MaximumLength)
		{
			return operationResult;
		}
		var consumed = 0;
		var hasInvalid = false;
		var text = this.CollectFiltered(ref input, out consumed, out hasInvalid);
		if (hasInvalid)
		{
			operationResult |= OperationResult.HasInvalid;
		}
		if (string.IsNullOrEmpty(text))
		{
			if (selectionStart >= Math.Max(this.Text.Length, this.MinimumLength))
			{
				input = input.Remove(0, consumed);
				return operationResult;
			}
			return OperationResult.Fail;
		}
		else
		{
			input = input.Remove(0, consumed);
			var stringBuilder = new StringBuilder(this.buffer.ToString());
			stringBuilder = new StringBuilder(stringBuilder.ToString().PadRight(this.MinimumLength, BlankChar));
			stringBuilder.Insert(selectionStart, text);
			var newText = stringBuilder.ToString();
			if (newText.Length > this.MaximumLength)
			{
				newText = newText.Substring(0, this.MaximumLength);
			}
			this.buffer = new StringBuilder(newText.TrimEnd(BlankChar));
			this.Select(selectionStart + text.Length, selectionStart + text.Length);
			return operationResult;
		}
	}

	// 移除指定字符的文本段，并将当前指定位置移向段的结尾
	public override OperationResult Remove()
	{
		// Deletes the selected range, clamped to the buffer, and always moves the caret to the
		// start of the range. Example: "ABCD" with selection 3 to 1 becomes "AD" with the caret at
		// 1.
		var start = Math.Min(this.SelectionStart, this.SelectionEnd);
		var length = Math.Abs(this.SelectionStart - this.SelectionEnd);
		if (length > 0 && start < this.buffer.Length)
		{
			var text = this.buffer.ToString().Remove(start, Math.Min(length, this.buffer.Length - start));
			this.buffer = new StringBuilder(text.TrimEnd(BlankChar));
		}
		this.Select(start, start);
		return OperationResult.Success;
	}

	// 清除段中的字符
	public override void Clear()
	{
		this.buffer = new StringBuilder();
		this.Select(0, 0);
	}

	/// <summary>
	/// The state keeps the filter reference and a string copy of the buffer. RestoreState builds a
	/// new buffer from that string and reapplies the saved AutoConvert to the filter.
	/// </summary>
	public override object CreateState()
	{
		return new MaskedSegmentState(this);
	}

	public override void RestoreState(object options)
	{
		base.RestoreState(options);
		var state = options as MaskedSegmentState;

		if (state != null)
		{
			this.minimumLength = state.minimumLength;
			this.maximumLength = state.maximumLength;
			this.characterFilter = state.characterFilter;
			this.buffer = new StringBuilder(state.buffer);
			this.characterFilter.AutoConvert = state.autoConvert;
			this.autoConvertLocked = state.autoConvertLocked;
			this.marker = state.marker;
			this.flagged = state.flagged;
		}
	}

	// 保存段的状态
	protected class MaskedSegmentState : AbstractSegment.SegmentState
	{
		public CharacterFilter characterFilter;
		public string buffer;
		public int minimumLength;
		public int maximumLength;
		public bool autoConvert;
		public bool autoConvertLocked;
		public char marker;
		public bool flagged;

		public MaskedSegmentState(MaskedSegment segment) : base(segment)
		{
			this.characterFilter = segment.characterFilter;
			this.autoConvert = segment.characterFilter.AutoConvert;
			this.buffer = segment.buffer.ToString();
			this.minimumLength = segment.minimumLength;
			this.maximumLength = segment.maximumLength;
			this.autoConvertLocked = segment.autoConvertLocked;
			this.marker = segment.marker;
			this.flagged = segment.flagged;
		}
	}
}
