/*
 * Combines filters so that a character matches only when every inner filter accepts it under that
 * filter's own Include setting.
 */
using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// 複数のフィルタ結果の積集合アルゴリズムを提供します。
	/// </summary>
	[System.Serializable]
	internal class IntersectFilter : CharacterFilter
	{
		/// <summary>
		/// フィルタが保持しているチェック対象文字。
		/// </summary>
		private CharacterFilter[] _filters;

		/// <summary>
		/// 複数のフィルタを積集合処理を行うフィルタのインスタンスを作成します。
		/// </summary>
		/// <param name="filters">合成するフィルタ。</param>
		public IntersectFilter(CharacterFilter[] filters)
		{
			_filters = filters;
		}

		/// <summary>
		/// 指定された文字が含まれているかをアルゴリズム。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// With no inner filters the base result, false, is returned.
			if (_filters == null || _filters.Length == 0)
			{
				return base.IsMatchingChar(ch);
			}

			for (int i = 0; i < _filters.Length; i++)
			{
				// For example, an inner filter with Include false fails the character here exactly
				// when it matches it.
				if (_filters[i].IsMatchingChar(ch) != _filters[i].Include)
				{
					return false;
				}
			}

			return true;

		}
	}
}
