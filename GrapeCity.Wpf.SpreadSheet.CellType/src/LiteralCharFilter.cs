/*
 * Lets a TextFilter format mix literal characters with type letters. ParseFormat asks GetUserChars
 * to move literals into LiteralChars and return the remaining pattern for TextFilter;
 * IsMatchingChar accepts a listed literal before any type test.
 */
using System.Text;
using System.Collections.Generic;
using SR = GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR;
using System.Globalization;
using GrapeCity.Windows.Text.Filters;

internal class LiteralCharFilter : TextFilter
{
	#region Fields (3) 

	private List<char> _userChars_Include;
	private bool _alwaysFalse;
	/// <summary>
	/// Shared by all instances; SpaceAwareLiteralFilter's static constructor adds Ｓ and S here,
	/// after which IsUserChar treats them as type letters in every instance.
	/// </summary>
	protected static List<char> SpecialChars = new List<char>(new char[] { 'Ａ', 'A', 'ａ', 'a', 'Ｋ', 'K', '９', '9', '＃', '#', '＠', '@', 'Ｂ', 'B', 'Ｘ', 'X', 'Ｊ', 'Ｚ', 'H', 'Ｎ', 'N', 'Ｇ', 'Ｔ' });

	#endregion Fields 

	#region Properties (1) 

	public List<char> LiteralChars
	{
		get
		{
			if (this._userChars_Include == null)
			{
				this._userChars_Include = new List<char>();
			}
			return this._userChars_Include;
		}
	}

	#endregion Properties 

	#region Methods (4) 

	// Protected Methods (2) 

	protected override void ParseFormat(string value)
	{
		this._alwaysFalse = false;
		this.LiteralChars.Clear();
		string format = this.GetUserChars(value);
		if (this.LiteralChars.Count != 0)
		{
			// A literals-only format such as "xy" or "^xy" leaves "" or "^", so only x and y
			// match; the TextFilter parse is skipped, which keeps its previous Include and flags.
			if (string.IsNullOrEmpty(format))
			{
				this._alwaysFalse = true;
				return;
			}
			if (format == '^'.ToString())
			{
				this._alwaysFalse = true;
				return;
			}
		}
		base.ParseFormat(format);
	}

	public override bool IsMatchingChar(char c)
	{
		// Literals match before tab handling and regardless of Include, so in "^Ax" the x is
		// accepted.
		if (this.LiteralChars.Contains(c))
		{
			return true;
		}
		if (this._alwaysFalse)
		{
			return false;
		}
		return base.IsMatchingChar(c);
	}

	protected virtual string GetUserChars(string format)
	{
		if (string.IsNullOrEmpty(format))
		{
			return format;
		}
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < format.Length; i++)
		{
			char c = format[i];
			if (c == '\\')
			{
				if (i == format.Length - 1)
				{
					throw new System.ArgumentException(SR.GetString(CultureInfo.CurrentUICulture , "Exception.TextFilter.Format.Invalid"));
				}
				// Only characters that would otherwise be special may be escaped: "\A" or "\^"
				// adds a literal, while "\x" or an escaped space throws.
				if ((IsUserChar(format[i + 1])) || (format[i + 1] == '　') || (format[i + 1] == ' '))
				{
					throw new System.ArgumentException(SR.GetString(CultureInfo.CurrentUICulture , "Exception.TextFilter.Format.Invalid"));
				}
				if (!this.LiteralChars.Contains(format[i + 1]))
				{
					this.LiteralChars.Add(format[i + 1]);
				}
				i++;
				continue;
			}
			if (IsUserChar(c))
			{
				if (!this.LiteralChars.Contains(c))
				{
					this.LiteralChars.Add(c);
				}
			}
			else
			{
				// Type letters, caret and unescaped spaces stay in the remainder, and
				// TextFilter.ParseFormat rejects a space.
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	private static bool IsUserChar(char c)
	{
		switch (c)
		{
			case '\\':
				return false;
			case '^':
				return false;
			case ' ':
				return false;
			case '　':
				return false;
		}
		for (int i = 0; i < SpecialChars.Count; i++)
		{
			if (c == SpecialChars[i])
			{
				return false;
			}
		}
		return true;
	}

	#endregion Methods 
}
