/*
 * Accepts characters CharClassifier reports as upper kana and leaves every other character to the
 * base CharacterFilter.
 */
using System;


namespace GrapeCity.Windows.Text.Filters
{
	#region UpperKanaFilter

	/// <summary>
	/// 大文字のかなを通すフィルタです。
	/// </summary>
	[Serializable]
	internal class UpperKanaFilter : CharacterFilter
	{
		#region Constructors (1) 

		/// <summary>
		/// フィルタを初期化します。
		/// </summary>
		public UpperKanaFilter()
			: base()
		{
		}

		#endregion Constructors 

		#region Methods (1) 

		/// <summary>
		/// 文字が大文字のかなかどうかを判定します。
		/// </summary>
		public override bool IsMatchingChar(char c)
		{
			if (CharClassifier.IsUpperKanaUnicode(c))
			{
				return true;
			}
			// Anything else gets the base class's answer, so this filter can only widen what the
			// base accepts.
			return base.IsMatchingChar(c);
		}

		#endregion Methods 
	}
	#endregion
}
