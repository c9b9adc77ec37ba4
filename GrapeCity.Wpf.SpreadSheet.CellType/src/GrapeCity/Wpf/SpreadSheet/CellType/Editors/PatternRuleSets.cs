/*
 * Builds four shared rule sets of pattern matchers for reading backslash escapes, character-class
 * shortcuts, quantifiers and alternation bars in a pattern string. The static constructor runs
 * InitializeRules once. That method fills each PatternMatcher with PatternRule entries keyed by
 * the identity objects in PatternSymbols, and the four read-only properties hand out those same
 * instances. Three nested matchers recognise escapes for a hex byte, a four-digit hex code unit
 * and a three-digit octal byte: MatchLength measures a token and DecodeChar turns it into a
 * character. KeywordPattern maps fixed keywords to replacement text, so the same keys can stand
 * for themselves in one set and for expanded ranges in another.
 */
using System;
using System.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	internal abstract class PatternRuleSets
	{
		/// <summary>
		/// Holds the numeric escapes, class and shortcut keys kept as written, brace, bracket and
		/// parenthesis groups, and the *, + and ? shorthands.
		/// </summary>
		private static PatternMatcher primaryRules;
		/// <summary>
		/// Shares the numeric escapes with primaryRules, but class keys expand to range text and
		/// shortcut keys lose their backslash; it also holds the dash and caret literals.
		/// </summary>
		private static PatternMatcher extendedRules;

		/// <summary>
		/// Holds only a comma literal and a rule that rejects a backslash with the quantifier
		/// message.
		/// </summary>
		private static PatternMatcher quantifierRules;

		/// <summary>
		/// Holds the numeric escapes plus the vertical bar literal.
		/// </summary>
		private static PatternMatcher validationRules;

		/// <summary>
		/// The static constructor finishes before any static member is read, so the properties
		/// never return a rule set that has not been built yet.
		/// </summary>
		static PatternRuleSets()
		{
			PatternRuleSets.InitializeRules();
		}

		/// <summary>
		/// Every caller gets the same shared instance; nothing here copies it, and the same holds
		/// for the other three properties.
		/// </summary>
		public static PatternMatcher PrimaryRules
		{
			get
			{
				return PatternRuleSets.primaryRules;
			}
		}

		public static PatternMatcher ExtendedRules
		{
			get
			{
				return PatternRuleSets.extendedRules;
			}
		}

		public static PatternMatcher QuantifierRules
		{
			get
			{
				return PatternRuleSets.quantifierRules;
			}
		}

		public static PatternMatcher ValidationRules
		{
			get
			{
				return PatternRuleSets.validationRules;
			}
		}

		/// <summary>
		/// Builds the key tables first, then the four matchers. The tables are shared, so
		/// primaryRules and extendedRules differ only in which text array each KeywordPattern pairs
		/// with the keys.
		/// </summary>
		private static void InitializeRules()
		{
			// Backslash escapes for class shortcuts, with each plain key followed by its mapped
			// counterpart. For example, Backslash + UpperA gives the two-char key \A. Index i here
			// pairs with index i in classRanges.
			string[] classKeys = new string[]
			{
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperA.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperA.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.LowerA.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedLowerA.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperD.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperD.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperB.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperB.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperX.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperX.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperW.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperW.ToString()
			};
			// Range text for each class key, paired by index: \A gives A-Z, \a gives a-z, \D gives
			// 0-9, \B gives 0-1, \X gives 0-9A-Fa-f and \W gives a-zA-Z_0-9. Each odd entry is the
			// same range built from the mapped chars. Both arrays must keep the same length or the
			// KeywordPattern constructor throws.
			string[] classRanges = new string[]
			{
				string.Empty + PatternRuleSets.PatternSymbols.UpperA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.UpperZ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedUpperA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperZ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.LowerA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.LowerZ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedLowerA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedLowerZ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Digit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.Digit9.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedDigit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedDigit9.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Digit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.Digit1.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedDigit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedDigit1.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Digit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.Digit9.ToString() + string.Empty + PatternRuleSets.PatternSymbols.UpperA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.UpperF.ToString() + string.Empty + PatternRuleSets.PatternSymbols.LowerA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.LowerF.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedDigit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedDigit9.ToString() + string.Empty + PatternRuleSets.PatternSymbols.MappedUpperA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperF.ToString() + string.Empty + PatternRuleSets.PatternSymbols.MappedLowerA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedLowerF.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.LowerA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.LowerZ.ToString() + string.Empty + PatternRuleSets.PatternSymbols.UpperA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.UpperZ.ToString() + string.Empty + PatternRuleSets.PatternSymbols.Underscore.ToString() + string.Empty + PatternRuleSets.PatternSymbols.Digit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.Digit9.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedLowerA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedLowerZ.ToString() + string.Empty + PatternRuleSets.PatternSymbols.MappedUpperA.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperZ.ToString() + string.Empty + PatternRuleSets.PatternSymbols.MappedUnderscore.ToString() + string.Empty + PatternRuleSets.PatternSymbols.MappedDigit0.ToString() + PatternRuleSets.PatternSymbols.Dash.ToString() + PatternRuleSets.PatternSymbols.MappedDigit9.ToString()
			};
			// Shortcut escapes, nine entries, paired by index with shortcutTexts.
			string[] shortcutKeys = new string[]
			{
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperK.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperK.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperJ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperZ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperH.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.UpperN.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperN.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperG.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.Backslash.ToString() + PatternRuleSets.PatternSymbols.MappedUpperT.ToString()
			};
			// The same letters without the backslash, so in extendedRules \K reads as K.
			string[] shortcutTexts = new string[]
			{
				string.Empty + PatternRuleSets.PatternSymbols.UpperK.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedUpperK.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedUpperJ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedUpperZ.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.UpperH.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.UpperN.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedUpperN.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedUpperG.ToString(),
				string.Empty + PatternRuleSets.PatternSymbols.MappedUpperT.ToString()
			};
			// The three numeric escapes come first, followed by class and shortcut keywords that
			// map to themselves, so a token is recognised but its text stays as written.
			PatternRuleSets.primaryRules = new PatternMatcher(PatternRuleSets.PatternSymbols.Backslash, PatternRuleSets.PatternSymbols.PrimaryKey);
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.HexAsciiPattern(), RuleFlags._ani));
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.HexUnicodePattern(), RuleFlags._ani));
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.OctalAsciiPattern(), RuleFlags._ani));
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.BracketKey, new PatternRuleSets.KeywordPattern(classKeys, classKeys), RuleFlags._ani));
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.TextKey, new PatternRuleSets.KeywordPattern(shortcutKeys, shortcutKeys), RuleFlags._ani));
			// Brace, bracket and parenthesis groups each get a QuotedPattern built with a
			// backslash and that group's own opening and closing chars.
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.BraceKey, new QuotedPattern('\\', '{', '}', false, true)));
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.BracketKey, new QuotedPattern('\\', '[', ']', false, true)));
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.ParenKey, new QuotedPattern('\\', '(', ')', false, true)));
			// Quantifier shorthands are rewritten as brace text under BraceKey: * becomes "0,", +
			// becomes "1," and ? becomes "0,1".
			PatternRuleSets.primaryRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.BraceKey, new PatternRuleSets.KeywordPattern(new string[]
			{
				"*",
				"+",
				"?"
			}, new string[]
			{
				"0,",
				"1,",
				"0,1"
			}), RuleFlags._ani));
			// Reuses the same keys but pairs classKeys with classRanges and shortcutKeys with
			// shortcutTexts, and adds the dash and caret as literals; it has no group or
			// quantifier rules.
			PatternRuleSets.extendedRules = new PatternMatcher(PatternRuleSets.PatternSymbols.Backslash, PatternRuleSets.PatternSymbols.PrimaryKey);
			PatternRuleSets.extendedRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.HexAsciiPattern(), RuleFlags._ani));
			PatternRuleSets.extendedRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.HexUnicodePattern(), RuleFlags._ani));
			PatternRuleSets.extendedRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.OctalAsciiPattern(), RuleFlags._ani));
			PatternRuleSets.extendedRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.BracketKey, new PatternRuleSets.KeywordPattern(classKeys, classRanges), RuleFlags._ani));
			PatternRuleSets.extendedRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.TextKey, new PatternRuleSets.KeywordPattern(shortcutKeys, shortcutTexts), RuleFlags._ani));
			PatternRuleSets.extendedRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.DashKey, new LiteralPattern(PatternRuleSets.PatternSymbols.Dash.ToString())));
			PatternRuleSets.extendedRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.LiteralKey, new LiteralPattern(PatternRuleSets.PatternSymbols.Caret.ToString())));
			// Accepts the comma as a literal and flags a backslash as an error under ErrorKey with
			// the given message.
			PatternRuleSets.quantifierRules = new PatternMatcher(PatternRuleSets.PatternSymbols.Backslash, PatternRuleSets.PatternSymbols.PrimaryKey);
			PatternRuleSets.quantifierRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.LiteralKey, new LiteralPattern(PatternRuleSets.PatternSymbols.Comma.ToString()), RuleFlags._ani));
			PatternRuleSets.quantifierRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.ErrorKey, new ForbiddenPattern(new string[]
			{
				PatternRuleSets.PatternSymbols.Backslash.ToString()
			}, "Not supports '\\' in the quantifier"), RuleFlags._ani));
			// Keeps only the numeric escapes and the vertical bar literal.
			PatternRuleSets.validationRules = new PatternMatcher(PatternRuleSets.PatternSymbols.Backslash, PatternRuleSets.PatternSymbols.PrimaryKey);
			PatternRuleSets.validationRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.HexAsciiPattern(), RuleFlags._ani));
			PatternRuleSets.validationRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.HexUnicodePattern(), RuleFlags._ani));
			PatternRuleSets.validationRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.PrimaryKey, new PatternRuleSets.OctalAsciiPattern(), RuleFlags._ani));
			PatternRuleSets.validationRules.Add(new PatternRule(PatternRuleSets.PatternSymbols.LiteralKey, new LiteralPattern(PatternRuleSets.PatternSymbols.VerticalBarChar.ToString())));
		}

		/// <summary>
		/// Matches one of a fixed list of keywords at a position and gives back the text paired
		/// with it; keywords and texts are parallel arrays.
		/// </summary>
		internal class KeywordPattern : PatternBase, IPatternMatcher
		{
			private string[] keywords;

			private string[] texts;

			/// <summary>
			/// Null arrays are treated as empty. The arrays are stored by reference, so later
			/// changes made by the caller show through.
			/// </summary>
			public KeywordPattern(string[] keywords, string[] texts)
			{
				if (keywords == null)
				{
					keywords = new string[0];
				}
				if (texts == null)
				{
					texts = new string[0];
				}
				// Pairing is by index, so unequal lengths would leave a keyword with no text or a
				// text with no keyword.
				if (keywords.Length != texts.Length)
				{
					throw new ArgumentException("keywords is not matched to texts");
				}
				this.keywords = keywords;
				this.texts = texts;
			}

			/// <summary>
			/// Tries keywords in array order and returns the length of the first one found at
			/// index, which need not be the longest; 0 means no match. The comparison is
			/// case-sensitive but uses the current culture. For example, with keywords "*" and "+"
			/// and text "a+", index 1 returns 1.
			/// </summary>
			public int MatchLength(string text, int index)
			{
				for (int i = 0; i < keywords.Length; i++)
				{
					// The length test makes sure the whole keyword fits in what is left of text,
					// so a keyword cut off at the end never counts.
					if (keywords[i].Length <= text.Length - index && string.Compare(text, index, keywords[i], 0, keywords[i].Length, false) == 0)
					{
						return keywords[i].Length;
					}
				}
				return 0;
			}

			/// <summary>
			/// Looks the token up by exact ordinal equality and returns the text at the same index;
			/// if keywords repeat, the first one wins.
			/// </summary>
			public string GetText(string token)
			{
				for (int i = 0; i < keywords.Length; i++)
				{
					if (keywords[i] == token)
					{
						return texts[i];
					}
				}
				// An unknown token gives an empty string, not an error.
				return string.Empty;
			}
		}

		/// <summary>
		/// Recognises \xHH: a backslash, a lowercase x and exactly two hex digits, four chars in
		/// all.
		/// </summary>
		internal class HexAsciiPattern : PatternBase, IPatternMatcher
		{
			public int MatchLength(string text, int index)
			{
				// Null text or fewer than four chars left means no match, which also keeps the
				// indexed reads below in range.
				if (text == null || text.Length < index + 4)
				{
					return 0;
				}
				if (text[index] != '\\' || text[index + 1] != 'x')
				{
					return 0;
				}
				if (!this.IsHexDigit(text[index + 2]) || !this.IsHexDigit(text[index + 3]))
				{
					return 0;
				}
				return 4;
			}

			/// <summary>
			/// Expects a token already accepted by MatchLength. It skips the \x prefix and parses
			/// the rest as base 16, so \x41 gives 65, the char A. Any parse failure is rethrown as
			/// an ArgumentException that drops the original exception.
			/// </summary>
			public string DecodeChar(string token)
			{
				string result;
				try
				{
					char c = (char)Convert.ToInt16(token.Substring(2), 16);
					result = c.ToString();
				}
				catch
				{
					throw new ArgumentException("HexAscIIPattern");
				}
				return result;
			}

			internal bool IsHexDigit(char c)
			{
				return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
			}
		}

		internal class HexUnicodePattern : PatternBase, IPatternMatcher
		{
			public int MatchLength(string text, int index)
			{
				if (text == null || text.Length < index + 6)
				{
					return 0;
				}
				if (text[index] != '\\' || text[index + 1] != 'u')
				{
					return 0;
				}
				if (!this.IsHexDigit(text[index + 2]) || !this.IsHexDigit(text[index + 3]) || !this.IsHexDigit(text[index + 4]) || !this.IsHexDigit(text[index + 5]))
				{
					return 0;
				}
				return 6;
			}

			public string DecodeChar(string token)
			{
				string result;
				try
				{
					// Convert.ToInt16 with base 16 reads the digits as a 16-bit two's complement
					// value, so FFFF gives -1. In the default unchecked context, the cast to char
					// turns that back into U+FFFF, so each four-digit value maps to its own code
					// unit.
					char c = (char)Convert.ToInt16(token.Substring(2), 16);
					result = c.ToString();
				}
				catch
				{
					throw new ArgumentException("HexUnicodePattern");
				}
				return result;
			}

			internal bool IsHexDigit(char c)
			{
				return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
			}
		}

		/// <summary>
		/// Recognises a backslash followed by exactly three octal digits, four chars in all.
		/// </summary>
		internal class OctalAsciiPattern : PatternBase, IPatternMatcher
		{
			public int MatchLength(string text, int index)
			{
				if (text == null || text.Length < index + 4)
				{
					return 0;
				}
				if (text[index] != '\\')
				{
					return 0;
				}
				if (!this.IsOctalDigit(text[index + 1]) || !this.IsOctalDigit(text[index + 2]) || !this.IsOctalDigit(text[index + 3]))
				{
					return 0;
				}
				// A first digit of 4 or more is refused, so the value stays within 0 to 255: \377
				// is the highest accepted and \400 gives 0.
				if (text[index + 1] >= '4')
				{
					return 0;
				}
				return 4;
			}

			public string DecodeChar(string token)
			{
				string result;
				try
				{
					// Skips only the backslash and parses the three digits as base 8; for example,
					// \101 gives 65, the char A.
					char c = (char)Convert.ToInt16(token.Substring(1), 8);
					result = c.ToString();
				}
				catch
				{
					// A failure becomes a FormatException whose message is the resource string
					// filled in with the pattern name and the token.
					throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", new object[]
					{
						"OctalAscIIPattern",
						token
					}));
				}
				return result;
			}

			internal bool IsOctalDigit(char c)
			{
				return c >= '0' && c <= '7';
			}
		}

		/// <summary>
		/// Character and key constants used to build the rule tables; every member is static, so an
		/// instance carries no state.
		/// </summary>
		public sealed class PatternSymbols
		{
			public PatternSymbols()
			{
			}

			public static readonly char Backslash = '\\';

			public static readonly char Dash = '-';

			public static readonly char VerticalBarChar = '|';

			public static readonly char Comma = ',';

			public static readonly char Caret = '^';

			public static readonly char UpperA = 'A';

			public static readonly char LowerA = 'a';

			public static readonly char UpperB = 'B';

			public static readonly char UpperD = 'D';

			public static readonly char UpperJ = 'J';

			public static readonly char UpperK = 'K';

			public static readonly char UpperW = 'W';

			public static readonly char UpperX = 'X';

			public static readonly char UpperZ = 'Z';

			public static readonly char UpperN = 'N';

			public static readonly char UpperG = 'G';

			public static readonly char LowerZ = 'z';

			public static readonly char Digit0 = '0';

			public static readonly char Digit1 = '1';

			public static readonly char Digit9 = '9';

			public static readonly char UpperF = 'F';

			public static readonly char LowerF = 'f';

			public static readonly char Underscore = '_';

			public static readonly char UpperH = 'H';

			/// <summary>
			/// Each mapped char is computed once by CharClassifier.m_bna from the quoted char and
			/// supplies the mapped half of each key and range pair.
			/// </summary>
			public static readonly char MappedUpperA = CharClassifier.m_bna('A');

			public static readonly char MappedLowerA = CharClassifier.m_bna('a');

			public static readonly char MappedUpperB = CharClassifier.m_bna('B');

			public static readonly char MappedUpperD = CharClassifier.m_bna('D');

			public static readonly char MappedUpperJ = CharClassifier.m_bna('J');

			public static readonly char MappedUpperK = CharClassifier.m_bna('K');

			public static readonly char MappedUpperW = CharClassifier.m_bna('W');

			public static readonly char MappedUpperX = CharClassifier.m_bna('X');

			public static readonly char MappedUpperZ = CharClassifier.m_bna('Z');

			public static readonly char MappedUpperT = CharClassifier.m_bna('T');

			public static readonly char MappedUpperN = CharClassifier.m_bna('N');

			public static readonly char MappedUpperG = CharClassifier.m_bna('G');

			public static readonly char MappedLowerZ = CharClassifier.m_bna('z');

			public static readonly char MappedDigit0 = CharClassifier.m_bna('0');

			public static readonly char MappedDigit1 = CharClassifier.m_bna('1');

			public static readonly char MappedDigit9 = CharClassifier.m_bna('9');

			public static readonly char MappedUpperF = CharClassifier.m_bna('F');

			public static readonly char MappedLowerF = CharClassifier.m_bna('f');

			public static readonly char MappedUnderscore = CharClassifier.m_bna('_');

			/// <summary>
			/// Each rule key is a fresh object with no data, so only its reference tells one rule
			/// kind from another.
			/// </summary>
			public static readonly object PrimaryKey = new object();

			public static readonly object LiteralKey = new object();

			public static readonly object BraceKey = new object();

			public static readonly object ErrorKey = new object();

			public static readonly object BracketKey = new object();

			public static readonly object ParenKey = new object();

			public static readonly object TextKey = new object();

			public static readonly object DashKey = new object();
		}
	}
}
