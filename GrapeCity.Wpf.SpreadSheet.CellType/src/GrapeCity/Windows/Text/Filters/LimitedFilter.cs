using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// 制限を持つフィルタです。
	/// </summary>
	[System.Serializable]
	internal class LimitedFilter : CharacterFilter
	{
		/// <summary>
		/// フィルタが保持しているチェック対象文字列。
		/// </summary>
		private string _includeChars = string.Empty;

		/// <summary>
		/// フィルタが保持しているチェック対象外文字列。
		/// </summary>
		private string _excludeChars = string.Empty;

		/// <summary>
		/// 制限を持つフィルタのインスタンスを作成します。
		/// </summary>
		/// <param name="includeChars">チェック対象の文字列。</param>
		/// <param name="excludeChars">チェック対象外の文字列。</param>
		public LimitedFilter(string includeChars, string excludeChars)
		{
			_includeChars = includeChars;
			_excludeChars = excludeChars;
		}

		/// <summary>
		/// 指定された文字が含まれているかをチェックするアルゴリズムを定義します。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// The include list takes priority. A non-empty exclude list accepts every character
			// that is not in it. Example: with include "abc" and exclude "xyz", 'a' and 'q' match
			// but 'x' does not.
			if (_includeChars != "" && _includeChars.IndexOf(ch) > -1)
			{
				return true;
			}

			if (_excludeChars != "" && _excludeChars.IndexOf(ch) == -1)
			{
				return true;
			}

			return base.IsMatchingChar(ch);
		}
	}
}
