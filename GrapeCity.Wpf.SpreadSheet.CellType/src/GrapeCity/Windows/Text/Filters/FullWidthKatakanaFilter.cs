using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// 全角カタカナチェック文字フィルタです。
	/// </summary>
	[System.Serializable]
	internal class FullWidthKatakanaFilter : CharacterFilter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FullWidthKatakanaFilter"/> class.
		/// </summary>
		public FullWidthKatakanaFilter()
		{
		}

		/// <summary>
		/// 指定された文字が全角カタカナかどうかのチェックアルゴリズム。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// Both classifier tests must hold for a character to match.
			if (CharClassifier.m_bmp(ch) && CharClassifier.m_aom(ch))
			{
				return true;
			}

			return base.IsMatchingChar(ch);
		}
	}
}
