using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// 全角チェック文字フィルタです。
	/// </summary>
	[System.Serializable]
	internal class FullWidthFilter : CharacterFilter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FullWidthFilter"/> class.
		/// </summary>
		public FullWidthFilter()
		{
		}

		/// <summary>
		/// 指定された文字が全角かどうかをチェックアルゴリズム。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public override bool IsMatchingChar(char ch)
		{
			// Accepts whatever CharClassifier.m_bmp accepts. The base method always returns false,
			// so it adds nothing.
			if (CharClassifier.m_bmp(ch))
			{
				return true;
			}

			return base.IsMatchingChar(ch);
		}
	}
}
