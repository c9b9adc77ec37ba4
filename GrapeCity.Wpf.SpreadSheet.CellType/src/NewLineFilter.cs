/*
 * Matches the seven characters in NewLineChars, line feed and carriage return among them; every
 * other character does not match.
 */
using System;
using System.Collections.Generic;

internal class NewLineFilter : GrapeCity.Windows.Text.Filters.CharacterFilter
{
	/// <summary>
	/// 改行文字。
	/// </summary>	
	internal static readonly List<char> NewLineChars = new List<char>(new char[] {'\n', '\r', '\u000B', '\u000C', '\u0085', '\u2028', '\u2029' });

	/// <summary>
	/// 指定された文字が含まれているかをアルゴリズム。
	/// </summary>
	/// <param name="ch">チェック対象文字。</param>
	/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
	public override bool IsMatchingChar(char ch)
	{
		if (NewLineFilter.NewLineChars.Contains(ch))
		{
			return true;
		}

		// Returns false directly instead of deferring to the base.
		return false;
	}
}
