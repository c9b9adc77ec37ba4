using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// 半角チェック文字フィルタです。
	/// </summary>
	[System.Serializable]
	internal class HalfWidthFilter : CharacterFilter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HalfWidthFilter"/> class.
		/// </summary>
		public HalfWidthFilter()
		{
		}

		/// <summary>
		/// 指定された文字が半角かどうかのチェックアルゴリズム。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// This is the exact complement of FullWidthFilter's test.
			if (!CharClassifier.m_bmp(ch))
			{
				return true;
			}

			return base.IsMatchingChar(ch);
		}
	}
}
