/*
 * Base filter that checks one character of a string at a time. Check tests the character at index
 * with IsMatchingChar, which subclasses override, and Include decides whether a match means accept
 * or reject. An accepted character is returned and index advances by one. Otherwise, when
 * AutoConvert is set, AutoConvertText tries a converted form; when it is not, an empty string
 * signals rejection.
 */
using System;

namespace GrapeCity.Windows.Text.Filters
{
	/// <summary>
	/// フィルタの基本クラスです。
	/// </summary>
	[System.Serializable]
	internal class CharacterFilter
	{
		/// <summary>
		/// チェック対象文字を含む/含めないの設定を表す値を取得または設定します。
		/// </summary>
		public bool Include
		{
			get
			{
				return _include;
			}
			set
			{
				_include = value;
			}
		}

		/// <summary>
		/// チェック対象文字の自動変換を行うかどうかを取得、または設定します。
		/// 変換対象文字の例）全角ｶﾀｶﾅ 自動変換時の例）全角カタカナ
		/// </summary>
		public bool AutoConvert
		{
			get
			{
				return _autoConvert;
			}
			set
			{
				_autoConvert = value;
			}
		}

		/// <summary>
		/// チェック対象文字を含む/含めないの設定を表す値を保持します。
		/// </summary>
		private bool _include = true;

		/// <summary>
		/// チェック対象文字の自動変換を行うかどうかを保持します。
		/// </summary>
		private bool _autoConvert = true;

		/// <summary>
		/// 文字チェックを行うフィルタの基本クラスのインスタンスを作成します。
		/// </summary>
		public CharacterFilter()
		{
		}

		/// <summary>
		/// 文字列の入力をチェックします。
		/// </summary>
		/// <param name="text">チェック対象文字列。</param>
		/// <param name="index">チェック開始位置。</param>
		/// <returns>エラーがなければチェック対象文字列、さもなくば空文字。</returns>
		public virtual string Check(string text, ref int index)
		{
			// index must lie inside text; text[index] throws otherwise.
			bool isMatch = IsMatchingChar(text[index]);

			// Accepts when the match result equals Include: with Include false, a non-matching
			// character passes and a matching one fails.
			if (isMatch && this.Include || !isMatch && !this.Include)
			{
				text = text.Substring(index, 1);
				index++;
				return text;
			}

			if (this.AutoConvert)
			{
				return this.AutoConvertText(text, ref index);  
			}

			return string.Empty;
		}

		/// <summary>
		/// 指定された文字チェックを行います。
		/// </summary>
		/// <param name="ch">チェック対象文字。</param>
		/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
		public virtual bool IsMatchingChar(char ch)
		{
			return false;
		}

		/// <summary>
		/// 指定された文字列の変換を行えるかどうかを調べます。
		/// </summary>
		/// <param name="text">チェック対象文字列。</param>
		/// <param name="index">チェック対象文字列の検索開始位置。</param>
		/// <returns>検索できる文字が見つかれば、その文字、見つからなければ空文字。</returns>
		protected virtual string AutoConvertText(string text, ref int index)
		{
	        CharSetBase charSet = CharSetBase.m_adc(text, index);

	        ITokenizer tokenizer = charSet.m_gzr();
			while (tokenizer.IsValid())
			{
				bool allAccepted = false;
				char[] chars = tokenizer.Separators;
				for (int i = 0; i < chars.Length; i++)
				{
					if (this.Include)
					{
						// Every separator character must pass the same Include rule; the first
						// failure ends the check.
						allAccepted = IsMatchingChar(chars[i]);
					}
					else
					{
						allAccepted = !IsMatchingChar(chars[i]);
					}

					if (!allAccepted)
					{
						break;
					}
				}

				if (allAccepted)
				{
					// index advances by the length of charSet.p_hgo, which need not equal the
					// length of the returned string.
					index += charSet.p_hgo.Length;
					return new string(chars);
				}
			}

			return string.Empty;
		}
	}
}
