/*
 * Adds space letters to LiteralCharFilter formats: S allows the half-width space and Ｓ the
 * full-width space U+3000. GetUserChars lets the base pull out literals, then strips S and Ｓ into
 * _whiteSpaceType and returns the rest for TextFilter.
 */
using System;
using System.Text;
using SR = GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR;

internal class SpaceAwareLiteralFilter : LiteralCharFilter
{
	#region Fields (2) 

	private SpaceFlags _whiteSpaceType;

	#endregion Fields 

	#region Constructors (1) 

	static SpaceAwareLiteralFilter()
	{
		// Added to the shared list so the base GetUserChars leaves S and Ｓ in the remainder
		// instead of taking them as literals.
		SpecialChars.Add('Ｓ');
		SpecialChars.Add('S');
	}

	#endregion Constructors 

	#region Methods (2) 

	// Protected Methods (1) 

	/// <summary>
	/// 書式情報を読み込みます。
	/// </summary>
	protected override string GetUserChars(string format)
	{
		this._isS = false;
		this._whiteSpaceType = SpaceFlags.None;

		if (string.IsNullOrEmpty(format))
			return format;

		format = base.GetUserChars(format);

		StringBuilder psb = new StringBuilder();
		string result;

		for (int i = 0; i < format.Length; i++)
		{
			char c = format[i];

			if (c == 'Ｓ')
			{
				this._whiteSpaceType = this._whiteSpaceType | SpaceFlags.FullWidthSpace;
			}
			else if (c == 'S')
			{
				this._whiteSpaceType = this._whiteSpaceType | SpaceFlags.HalfWidthSpace;
			}
			else
			{
				psb.Append(c);
			}
		}
		result = psb.ToString();
		// No type letters are left, as in "S" or "^Sx".
		if (result.Length == 0 || result == "^")
		{
			this._isS = true;
		}
		else
		{
			this._isS = false;
		}

		return result;
	}

	// Public Methods (1) 

	/// <summary>
	/// 文字列と書式が一致するかどうかを判定します。
	/// </summary>
	public override bool IsMatchingChar(char c)
	{
		if (c == '\u3000')
		{
			if ((_whiteSpaceType & SpaceFlags.FullWidthSpace) == SpaceFlags.FullWidthSpace)
			{
				return true;
			}
		}
		else if (c == ' ')
		{
			if ((_whiteSpaceType & SpaceFlags.HalfWidthSpace) == SpaceFlags.HalfWidthSpace)
			{
				return true;
			}
		}

		// For such a format only the literals match beyond the flagged spaces: "S" accepts just
		// the half-width space.
		if (this._isS && this._whiteSpaceType != SpaceFlags.None)
		{
			return this.LiteralChars.Contains(c);
		}
		else
		{
			return base.IsMatchingChar(c);
		}
	}

	// Private Fields (1) 

	private bool _isS;

	#endregion Methods 

	#region Nested Classes (1) 

	/// <summary>
	/// HalfWidthSpace and FullWidthSpace are separate bits tested independently, so "SＳ" sets both.
	/// </summary>
	[Flags]
	private enum SpaceFlags
	{
		None = 0,
		HalfWidthSpace = 0x1,
		FullWidthSpace = 0x10,
		AllSpaces = 0x11
	};

	#endregion Nested Classes 
}
