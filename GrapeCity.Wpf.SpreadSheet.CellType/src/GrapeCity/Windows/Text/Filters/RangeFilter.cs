using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// 文字の範囲によるチェック文字フィルタを表します。
	/// </summary>
	[System.Serializable]
	internal class RangeFilter : CharacterFilter
	{
		/// <summary>
		/// チェック対象の最初の文字を表します。
		/// </summary>
		private char _startChar;

		/// <summary>
		/// チェック対象の最後の文字を表します。
		/// </summary>
		private char _endChar;

		/// <summary>
		/// 文字の範囲で入力をチェックするフィルタを作成します。
		/// </summary>
		/// <param name="startChar">チェック範囲の開始文字。</param>
		/// <param name="endChar">チェック範囲の終了文字。</param>
		public RangeFilter(char startChar, char endChar)
		{
			_startChar = startChar;
			_endChar = endChar;
		}

		/// <summary>
		/// 指定された文字が含まれているかをチェックするアルゴリズムを定義します。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// Both bounds are inclusive. If the start is greater than the end, no character
			// matches the range. Example: 'a' to 'z' accepts 'm' but not 'A'.
			if (ch >= _startChar && ch <= _endChar)
			{
				return true;
			}

			return base.IsMatchingChar(ch);
		}
	}
}
