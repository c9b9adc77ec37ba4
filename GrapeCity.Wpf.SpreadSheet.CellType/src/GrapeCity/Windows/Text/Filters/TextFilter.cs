/*
 * Turns a pattern of type letters into CharType flags and tests single characters against them.
 * ParseFormat ORs one mask per letter into _allowTypes, and a leading caret sets Include to false.
 * IsMatchingChar picks the DBCS or SBCS branch from CharClassifier's width test and walks an
 * ordered chain of mask checks built on the private helpers. AllowDBCS and AllowSBCS read the same
 * flags together with Include.
 */
using System;
using System.Globalization;
using SR = GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR;


namespace GrapeCity.Windows.Text.Filters
{
	#region TextFilter

	/// <summary>
	/// テキストフィルタ
	/// </summary>
	[Serializable]
	internal class TextFilter : CharacterFilter
	{
		#region Fields (2) 

		string _format = string.Empty;
		/// <summary>
		/// Starts as All, so a filter whose Format is never set accepts every character, the same
		/// state an empty format produces.
		/// </summary>
		TextFilter.CharType _allowTypes = CharType.All;

		#endregion Fields 

		#region Properties (3) 

		/// <summary>
		/// パターン文字書式を取得および設定します。
		/// <para>
		/// 空の書式 (null を含む) の場合、全ての文字が通ります。
		/// 書式がキャレット (^) で始まる場合、<see cref="CharacterFilter.Include"/> が false になります。
		/// 先頭以外のキャレットや、以下にない文字を含む書式は <see cref="ArgumentException"/> になります。
		/// </para>
		/// <para>
		/// <para>A  : 半角英大文字</para>
		/// <para>Ａ  : 全角英大文字</para>
		/// <para>a  : 半角英小文字</para>
		/// <para>ａ  : 全角英小文字</para>
		/// <para>K  : 半角カタカナ</para>
		/// <para>Ｋ  : 全角カタカナ</para>
		/// <para>9  : 半角数字</para>
		/// <para>９  : 全角数字</para>
		/// <para>#  : 半角数字と記号 (+ - $ % \ , .)</para>
		/// <para>＃  : 全角数字と記号</para>
		/// <para>@  : 半角記号</para>
		/// <para>＠  : 全角記号</para>
		/// <para>B  : 半角2進数 (0,1)</para>
		/// <para>Ｂ  : 全角2進数 (０,１)</para>
		/// <para>X  : 半角16進数 (0-9, A-F)</para>
		/// <para>Ｘ  : 全角16進数</para>
		/// <para>Ｊ  : 全角ひらがな</para>
		/// <para>Ｚ  : すべての全角文字</para>
		/// <para>H  : すべての半角文字</para>
		/// <para>N  : 半角カタカナの大文字</para>
		/// <para>Ｎ  : 全角カタカナの大文字</para>
		/// <para>Ｇ  : 全角ひらがなの大文字</para>
		/// <para>Ｔ  : サロゲート文字</para>
		/// </para>
		/// </summary>
		public string Format
		{
			get
			{
				return this._format;
			}
			set
			{
				// ParseFormat runs before the field is assigned, so a format that throws leaves
				// Format unchanged, and ParseFormat restores the previous Include and _allowTypes.
				if (this.Format != value)
				{
					this.ParseFormat(value);
					this._format = value;
				}
			}
		}

		/// <summary>
		/// 全角文字を許容するかどうかを取得します。
		/// </summary>
		public bool AllowDBCS
		{
			get
			{
				// True when the flags name a DBCS type and Include is true, or name none and
				// Include is false. "^Ａ" gives a nonzero mask with Include false, so false; "A"
				// gives zero with Include true, also false; "" gives All, so true.
				return ((_allowTypes & CharType.DBCS_All) != 0) == this.Include;
			}
		}

		/// <summary>
		/// 半角文字を許容するかどうかを取得します。
		/// </summary>
		public bool AllowSBCS
		{
			get
			{
				// Same rule for the SBCS side: "A" leaves 0x40000005 & SBCS_All nonzero with
				// Include true, so true.
				return ((_allowTypes & CharType.SBCS_All) != 0) == this.Include;
			}
		}

		#endregion Properties 

		#region Constructors (1) 

		/// <summary>
		/// テキストフィルタを初期化します。
		/// </summary>
		public TextFilter()
			: base()
		{
		}

		#endregion Constructors 

		#region Methods (14) 

		// Protected Methods (1) 

		/// <summary>
		/// 書式文字列を解析し、許可する文字種を設定します。
		/// </summary>
		protected virtual void ParseFormat(string value)
		{
			// Include and _allowTypes are reset first, so nothing from the previous format carries
			// over into this one. Both are put back if the format turns out to be invalid.
			bool oldInclude = this.Include;
			this.Include = true;
			CharType oldValue = this._allowTypes;
			this._allowTypes = (CharType)0;
			// Null or empty allows every type with Include true.
			if ((value == null) || (value.Length == 0))
			{
				this._allowTypes = CharType.All;
				return;
			}

			// A bare caret keeps All but clears Include; IsMatchingChar still returns true for
			// every character except tab, CR and LF, which get Include.
			if (value == "^")
			{
				this.Include = false;
				this._allowTypes = CharType.All;
				return;
			}

			// 文字列のそれぞれの値でビットフィールドの論理演算を行います。
			for (int index = 0; index < value.Length; index++)
			{
				// Letters are ORed, so order and repeats make no difference: "A9" and "9AA" both
				// give 0x40000005 | 0x40000140 = 0x40000145.
				switch (value[index])
				{
					case '^':
						// A caret is legal only in the first position; anywhere else the old
						// settings are restored before throwing.
						if (index == 0)
							this.Include = false;
						else
						{
							this._allowTypes = oldValue;
							this.Include = oldInclude;
							throw new ArgumentException(SR.GetString( CultureInfo.CurrentUICulture , "Exception.TextFilter.Format.Invalid" ));
						}

						break;
					case 'Ａ':
						this._allowTypes |= CharType.DBCS_UpperAlphabet;
						break;
					case 'A':
						this._allowTypes |= CharType.SBCS_UpperAlphabet;
						break;
					case 'ａ':
						this._allowTypes |= CharType.DBCS_LowerAlphabet;
						break;
					case 'a':
						this._allowTypes |= CharType.SBCS_LowerAlphabet;
						break;
					case 'Ｋ':
						this._allowTypes |= CharType.DBCS_Katakana;
						break;
					case 'K':
						this._allowTypes |= CharType.SBCS_Katakana;
						break;
					case '９':
						this._allowTypes |= CharType.DBCS_Number;
						break;
					case '9':
						this._allowTypes |= CharType.SBCS_Number;
						break;
					case '＃':
						this._allowTypes |= CharType.DBCS_NumberSymbol;
						break;
					case '#':
						this._allowTypes |= CharType.SBCS_NumberSymbol;
						break;
					case '＠':
						this._allowTypes |= CharType.DBCS_Symbol;
						break;
					case '@':
						this._allowTypes |= CharType.SBCS_Symbol;
						break;
					case 'Ｂ':
						this._allowTypes |= CharType.DBCS_Binary;
						break;
					case 'B':
						this._allowTypes |= CharType.SBCS_Binary;
						break;
					case 'Ｘ':
						this._allowTypes |= CharType.DBCS_Hexadecimal;
						break;
					case 'X':
						this._allowTypes |= CharType.SBCS_Hexadecimal;
						break;
					case 'Ｊ':
						this._allowTypes |= CharType.DBCS_Hiragana;
						break;
					case 'Ｚ':
						// Ｚ together with H sets 0x84000000 | 0x42000000 = 0xC6000000, exactly
						// All, so "ＺH" takes the All shortcut in IsMatchingChar.
						this._allowTypes |= CharType.DBCS_All;
						break;
					case 'H':
						this._allowTypes |= CharType.SBCS_All;
						break;
					case 'N':
						this._allowTypes |= CharType.Upper_SBCS_Katakana;
						break;
					case 'Ｎ':
						this._allowTypes |= CharType.Upper_DBCS_Katakana;
						break;
					case 'Ｇ':
						this._allowTypes |= CharType.Upper_DBCS_Hiragana;
						break;
					case 'Ｔ':
						// Surrogate is bit 32 and carries neither the DBCS nor the SBCS bit, so a
						// format of just "Ｔ" lets surrogates through and fails every other
						// character at the width guards.
						this._allowTypes |= CharType.Surrogate;
						break;
					default:
						// The old bits and Include are restored before throwing.
						this._allowTypes = oldValue;
						this.Include = oldInclude;
						throw new ArgumentException(SR.GetString( CultureInfo.CurrentUICulture , "Exception.TextFilter.Format.Invalid" ));
				}
			}
		}

		// Public Methods (1) 

		/// <summary>
		/// 指定された文字と書式が一致するかどうかを調べます。
		/// </summary>
		public override bool IsMatchingChar(char c)
		{
			// These three return Include before any type test, so a plain filter accepts them and
			// a caret-led one rejects them, whatever letters the format has.
			switch (c)
			{
				case '\t':
				case '\r':
				case '\n':
					return this.Include;
			}

			bool match = false;
			// Include is not consulted here: an empty format and a bare caret both reach All and
			// answer true.
			if (_allowTypes == CharType.All)
				return true;

			if (char.IsSurrogate(c) && ((_allowTypes & CharType.Surrogate) == CharType.Surrogate))
				return true;

			// CharClassifier's width test chooses one branch and only that width's flags are
			// checked, so "A" alone never admits a DBCS-classified letter.
			if (CharClassifier.IsUnicodeDBCS(c))
			{
				// Every DBCS_ and Upper_DBCS_ mask includes 0x80000000, so a format naming no DBCS
				// type fails here at once.
				if ((this._allowTypes & CharType.DBCS) != CharType.DBCS)
					return false;

				// Each test requires the whole mask because masks share bits: with only Ａ set,
				// 0x80000006 & DBCS_LowerAlphabet 0x80000030 is 0x80000000, nonzero but unequal,
				// so lowercase stays rejected.
				if ((_allowTypes & CharType.DBCS_All) == CharType.DBCS_All)
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_LowerAlphabet) == CharType.DBCS_LowerAlphabet && IsLowerAlphabetUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_UpperAlphabet) == CharType.DBCS_UpperAlphabet && IsUpperAlphabetUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_Number) == CharType.DBCS_Number && this.IsNumber(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_Binary) == CharType.DBCS_Binary && IsBinaryUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_Hexadecimal) == CharType.DBCS_Hexadecimal && IsHexadecimalUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_Symbol) == CharType.DBCS_Symbol && IsSymbolUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_NumberSymbol) == CharType.DBCS_NumberSymbol && IsNumberSymbolUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.DBCS_Katakana) == CharType.DBCS_Katakana && IsKatakanaUnicode(c))
				{
					// With Include false, a character classed as both katakana and hiragana
					// matches here only if Ｊ is also set, and the hiragana branch below refuses
					// such a character, so both Ｋ and Ｊ are needed; with Include true either
					// letter suffices.
					if (this.Include)
					{ match = true; }
					else
					{
						bool _isHiraganaUnicode = IsHiraganaUnicode(c);
						if (!_isHiraganaUnicode)
						{ match = true; }
						else
						{ match = (_allowTypes & CharType.DBCS_Hiragana) == CharType.DBCS_Hiragana; }
					}
				}
				else if ((_allowTypes & CharType.DBCS_Hiragana) == CharType.DBCS_Hiragana && IsHiraganaUnicode(c))
				{
					if (this.Include)
					{ match = true; }
					else
					{
						// Reaching here with a katakana character means Ｋ's test above failed, so
						// Ｋ is unset and this lookup yields false.
						bool _isKatakanaUnicode = IsKatakanaUnicode(c);
						if (!_isKatakanaUnicode)
						{ match = true; }
						else
						{ match = (_allowTypes & CharType.DBCS_Katakana) == CharType.DBCS_Katakana; }
					}
				}
				else if ((_allowTypes & CharType.Upper_DBCS_Katakana) == CharType.Upper_DBCS_Katakana && IsKatakanaUnicode(c) && IsUpperKanaUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.Upper_DBCS_Hiragana) == CharType.Upper_DBCS_Hiragana && IsHiraganaUnicode(c) && IsUpperKanaUnicode(c))
				{
					match = true;
				}
			}
			else
			{
				// Mirrors the DBCS chain; every SBCS_ and Upper_SBCS_ mask carries 0x40000000, so
				// formats with no single-byte type stop here.
				if ((_allowTypes & CharType.SBCS) != CharType.SBCS)
					return false;

				if ((_allowTypes & CharType.SBCS_All) == CharType.SBCS_All)
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_LowerAlphabet) == CharType.SBCS_LowerAlphabet && IsLowerAlphabetUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_UpperAlphabet) == CharType.SBCS_UpperAlphabet && IsUpperAlphabetUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_Number) == CharType.SBCS_Number && this.IsNumber(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_Binary) == CharType.SBCS_Binary && IsBinaryUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_Hexadecimal) == CharType.SBCS_Hexadecimal && IsHexadecimalUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_Symbol) == CharType.SBCS_Symbol && IsSymbolUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_NumberSymbol) == CharType.SBCS_NumberSymbol && IsNumberSymbolUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.SBCS_Katakana) == CharType.SBCS_Katakana && IsKatakanaUnicode(c))
				{
					match = true;
				}
				else if ((_allowTypes & CharType.Upper_SBCS_Katakana) == CharType.Upper_SBCS_Katakana && IsKatakanaUnicode(c) && IsUpperKanaUnicode(c))
				{
					match = true;
				}
			}
			// Outside tab, CR, LF and the kana branches, Include does not change the result; it
			// reports whether c belongs to a listed type.
			return match;
		}

		// Private Methods (12) 

		private bool IsUpperAlphabetUnicode(char c)
		{
			return CharClassifier.IsUpperAlphabetUnicode(c);
		}

		private bool IsLowerAlphabetUnicode(char c)
		{
			return CharClassifier.IsLowerAlphabetUnicode(c);
		}

		private bool IsNumber(char c)
		{
			return CharClassifier.IsUnicodeNumber(c);
		}

		private bool IsBinaryUnicode(char c)
		{
			// A DBCS-classified character is first passed through CharClassifier.GetUnicodeSBCS,
			// so the same ASCII comparisons serve both the Ｂ and B masks; the width branch has
			// already decided which mask applies.
			c = CharClassifier.IsUnicodeDBCS(c) ? CharClassifier.GetUnicodeSBCS(c) : c;
			return c == '0' || c == '1';
		}

		private bool IsHexadecimalUnicode(char c)
		{
			c = CharClassifier.IsUnicodeDBCS(c) ? CharClassifier.GetUnicodeSBCS(c) : c;
			// After the same mapping, accepts A to F in either case plus digits.
			return c == 'A' || c == 'B' || c == 'C' || c == 'D' || c == 'E' || c == 'F' ||
				c == 'a' || c == 'b' || c == 'c' || c == 'd' || c == 'e' || c == 'f' ||
				CharClassifier.IsUnicodeNumber(c);
		}

		private bool IsSymbolUnicode(char c)
		{
			// No width mapping here: DBCS_Symbol and SBCS_Symbol share this test and differ only
			// by the branch that calls it.
			return Char.IsSymbol(c) || Char.IsPunctuation(c);
		}

		private bool IsNumberSymbolUnicode(char c)
		{
			c = CharClassifier.IsUnicodeDBCS(c) ? CharClassifier.GetUnicodeSBCS(c) : c;
			// After the same mapping, accepts digits and + - $ % \ , . for both ＃ and #.
			return CharClassifier.IsUnicodeNumber(c) || c == '+' || c == '-' || c == '$' || c == '%' || c == '\\' || c == ',' || c == '.';
		}

		private bool IsKatakanaUnicode(char c)
		{
			return CharClassifier.IsKatakanaUnicode(c);
		}

		private bool IsHiraganaUnicode(char c)
		{
			return CharClassifier.IsHiraganaUnicode(c);
		}

		private bool IsDBCSUnicode(char c)
		{
			return CharClassifier.IsUnicodeDBCS(c);
		}

		private bool IsSBCSUnicode(char c)
		{
			return !CharClassifier.IsUnicodeDBCS(c);
		}

		private bool IsUpperKanaUnicode(char c)
		{
			return CharClassifier.IsUpperKanaUnicode(c);
		}

		#endregion Methods 

		/// <summary>
		/// Each width-specific mask ORs the DBCS bit 0x80000000 or the SBCS bit 0x40000000 with
		/// type bits; Surrogate at bit 32 needs the ulong underlying type.
		/// </summary>
		[Serializable]
		[Flags()]
		private enum CharType : ulong
		{
			UpperAlphabet = 0x04,
			DBCS_UpperAlphabet = 0x80000006,
			SBCS_UpperAlphabet = 0x40000005,

			LowerAlphabet = 0x20,
			DBCS_LowerAlphabet = 0x80000030,
			SBCS_LowerAlphabet = 0x40000028,

			Number = 0x100,
			DBCS_Number = 0x80000180,
			SBCS_Number = 0x40000140,

			Binary = 0x800,
			DBCS_Binary = 0x80000C00,
			SBCS_Binary = 0x40000A00,

			Hexadecimal = 0x4000,
			DBCS_Hexadecimal = 0x80006000,
			SBCS_Hexadecimal = 0x40005000,

			Symbol = 0x20000,
			DBCS_Symbol = 0x80030000,
			SBCS_Symbol = 0x40028000,

			NumberSymbol = 0x100000,
			DBCS_NumberSymbol = 0x80180000,
			SBCS_NumberSymbol = 0x40140000,

			Katakana = 0x800000,
			DBCS_Katakana = 0x80C00000,
			SBCS_Katakana = 0x40A00000,

			DBCS_Hiragana = 0x81000000,

			Upper_SBCS_Katakana = 0x48000000,
			Upper_DBCS_Katakana = 0x90000000,
			Upper_DBCS_Hiragana = 0xA0000000,

			All = 0xC6000000,
			DBCS_All = 0x84000000,
			SBCS_All = 0x42000000,

			DBCS = 0x80000000,
			SBCS = 0x40000000,

			Surrogate = 0x01L << 32,
		}
	}
	#endregion
}
