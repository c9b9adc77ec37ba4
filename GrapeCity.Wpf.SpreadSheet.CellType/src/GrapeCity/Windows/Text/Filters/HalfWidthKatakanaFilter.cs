using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// 半角カタカナチェック文字フィルタです。
	/// </summary>
	[System.Serializable]
	internal class HalfWidthKatakanaFilter : CharacterFilter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HalfWidthKatakanaFilter"/> class.
		/// </summary>
		public HalfWidthKatakanaFilter()
		{
		}
		
		/// <summary>
		/// 指定された文字が半角カタカナかどうかのチェックアルゴリズム。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// Matches characters that pass m_aom but fail m_bmp, which is the complement of
			// FullWidthKatakanaFilter's width test.
			if (!CharClassifier.m_bmp(ch) && CharClassifier.m_aom(ch))
			{
				return true;
			}

			return base.IsMatchingChar(ch);
		}
	}
}
