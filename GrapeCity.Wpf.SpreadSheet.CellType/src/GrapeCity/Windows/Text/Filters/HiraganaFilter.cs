using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// ひらがなチェック文字フィルタです。
	/// </summary>
	[System.Serializable]
	internal class HiraganaFilter : CharacterFilter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HiraganaFilter"/> class.
		/// </summary>
		public HiraganaFilter()
		{
		}

		/// <summary>
		/// 指定された文字がひらがなかどうかのチェックアルゴリズム。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// Matches whatever CharClassifier.m_aon accepts.
			if (CharClassifier.m_aon(ch))
			{
				return true;
			}

			return base.IsMatchingChar(ch);
		}
	}
}
