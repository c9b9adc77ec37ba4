/*
 * Accepts a character when any wrapped filter does, and otherwise falls back to the base
 * CharacterFilter. The constructor remembers a HiraganaFilter and a FullWidthKatakanaFilter from
 * the list so that, when Include is false, IsMatchingChar can decide the long vowel mark apart
 * from them.
 */
using System;


namespace GrapeCity.Windows.Text.Filters
{
	#region UnionFilter

	/// <summary>
	/// 複数のフィルタを組み合わせ、いずれかのフィルタに合致する文字を通すフィルタです。
	/// </summary>
	[Serializable]
	internal class UnionFilter : CharacterFilter
	{
		#region Fields (4) 

		private CharacterFilter[] _filters;
		private const char SPECIALJPCHAR = 'ー';
		private CharacterFilter _hiranagaFilter;
		private CharacterFilter _katakanaFilter;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// 指定したフィルタを組み合わせてフィルタを初期化します。
		/// </summary>
		public UnionFilter(CharacterFilter[] filters)
		{
			// The caller's array is kept by reference; a null or empty one leaves matching to the
			// base class.
			this._filters = filters;
			if (filters != null)
			{
				foreach (CharacterFilter filter in filters)
				{
					if (filter is HiraganaFilter)
					{
						this._hiranagaFilter = filter;
					}
					else if (filter is FullWidthKatakanaFilter)
					{
						this._katakanaFilter = filter;
					}
				}
			}
		}

		#endregion Constructors 

		#region Methods (1) 

		/// <summary>
		/// 組み合わせたフィルタのいずれかに文字が合致するかどうかを判定します。
		/// </summary>
		public override bool IsMatchingChar(char c)
		{
			if (this._filters == null || this._filters.Length == 0)
			{
				return base.IsMatchingChar(c);
			}

			// && binds first, so the plain any-match loop runs when Include is true or when
			// neither kana filter was found.
			if (this.Include || this._hiranagaFilter == null && this._katakanaFilter == null)
			{
				foreach (CharacterFilter filter in this._filters)
				{
					if (filter.IsMatchingChar(c))
					{
						return true;
					}
				}
			}
			else
			{
				// 長音記号はひらがなとカタカナの両方に属するため、別に判定します。
				if (c == SPECIALJPCHAR)
				{
					// The mark counts as matched when both kana filters are present or another
					// filter matches it; with only one kana filter and no other match it is
					// rejected without the base fallback.
					bool match = this._hiranagaFilter != null && this._katakanaFilter != null;
					foreach (CharacterFilter filter in this._filters)
					{
						if (filter != this._hiranagaFilter && filter != this._katakanaFilter && filter.IsMatchingChar(c))
						{
							match = true;
							break;
						}
					}
					return match;
				}

				foreach (CharacterFilter filter in this._filters)
				{
					if (filter.IsMatchingChar(c))
					{
						return true;
					}
				}
			}
			return base.IsMatchingChar(c);
		}

		#endregion Methods 
	}
	#endregion
}
