/*
 * Builds a character filter from a character-subset pattern string. The result always intersects a
 * filter that rejects new-line characters with the filter parsed from the pattern.
 * GetIndexedFilter rejects null, tries a special-character lookup for two-character patterns that
 * start with a backslash, and otherwise hands the text to GetCharFilter, which tokenizes it with
 * PatternRuleSets.ExtendedRules. GetCharFilter feeds characters, dashes and nested filters into
 * one reused CharSubsetAccumulator, and each include or exclude part sits between a Begin call and
 * a Finish call. Parse errors surface as FormatException.
 */
using GrapeCity.Windows.Text.Filters;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.Collections;
using System.Text;

internal abstract class CharSubsetFilterFactory
{
	public static CharacterFilter CreateCharSubsetFilter(string charSubSet)
	{
		CharacterFilter indexFilter = GetIndexedFilter(charSubSet);
		NewLineFilter newLineFilter = new NewLineFilter();
		// Include = false turns the NewLineFilter into an exclusion, so the intersection refuses
		// new-line characters whatever the pattern accepts.
		newLineFilter.Include = false;

		return new IntersectFilter(new CharacterFilter[]{
								newLineFilter,
								indexFilter});
	}

	private static CharacterFilter GetIndexedFilter(string charSubSet)
	{
		if (charSubSet == null)
		{
			throw new FormatException(SR.GetString(
				"FormatException.ValueIsNotVaild", "Pattern", charSubSet));
		}

		CharacterFilter cf = null;

		// Match special character pattern
		if (charSubSet.Length == 2 && charSubSet[0] == '\\')
		{
			cf = GetSpecialCharFilter(charSubSet[0]);
			// When this lookup yields null, the pattern is parsed as an ordinary subset below.
			if (cf != null)
			{
				return cf;
			}
		}

		cf = GetCharFilter(charSubSet);

		if (cf != null)
		{
			return cf;
		}

		throw new FormatException(SR.GetString(
			"FormatException.ValueIsNotVaild", "Pattern", charSubSet));
	}

	private static CharacterFilter GetCharFilter(string charSubSet)
	{
		// includes holds the part before the LiteralKey token and excludes the part after it;
		// match records that a LiteralKey has already been seen.
		CharacterFilter[] includes = null;
		CharacterFilter[] excludes = null;
		bool match = false;


		// One accumulator serves both parts. Begin resets it only when it is not already working,
		// and Finish clears it.
		var helper = new CharSubsetAccumulator();
		var main = PatternRuleSets.ExtendedRules.FindAll(charSubSet);

		helper.Begin();

		for (int i = 0; i < main.Count; i++)
		{

			// The first LiteralKey closes the include part and starts the exclude part; a second
			// LiteralKey makes the pattern invalid.
			if (main[i].cimoo == PatternRuleSets.PatternSymbols.LiteralKey)
			{
				if (match)
				{
					throw new FormatException(SR.GetString(
						"FormatException.ValueIsNotVaild", "CharSubSet", charSubSet));
				}

				match = true;
				includes = helper.Finish();
				helper.Begin();
				continue;
			}

			// A dash marks the pending character as a range start; the accumulator throws if no
			// character is pending or a dash is already pending.
			if (main[i].cimoo == PatternRuleSets.PatternSymbols.DashKey)
			{
				helper.FeedHyphen();
				continue;
			}

			if (main[i].cimoo == PatternRuleSets.PatternSymbols.PrimaryKey)
			{
				// Characters are fed one at a time, so a run such as abc adds three single
				// characters, while character, DashKey, character forms one range.
				for (int j = 0; j < main[i].Text.Length; j++)
				{
					helper.FeedChar(main[i].Text[j]);
				}
				continue;
			}


			if (main[i].cimoo == PatternRuleSets.PatternSymbols.BracketKey)
			{
				// Bracketed text is parsed recursively and added as one nested filter.
				CharacterFilter characterFilter = GetCharFilter(main[i].Text);
				if (characterFilter == null)
				{
					throw new FormatException(SR.GetString(
						"FormatException.ValueIsNotVaild", "CharSubSet", charSubSet));
				}

				helper.AddFilter(characterFilter);
				continue;
			}

			if (main[i].cimoo == PatternRuleSets.PatternSymbols.TextKey)
			{
				// A TextKey token is mapped through GetSpecialCharFilter using its first character
				// only.
				CharacterFilter characterFilter = GetSpecialCharFilter(main[i].Text[0]);
				helper.AddFilter(characterFilter);
				continue;
			}

			throw new FormatException(SR.GetString(
				"FormatException.ValueIsNotVaild", "CharSubSet", charSubSet));
		}

		// Without a LiteralKey, everything fed becomes the include part, and the result intersects
		// over that single union.
		if (match)
		{
			excludes = helper.Finish();
		}
		else
		{
			includes = helper.Finish();
			return new IntersectFilter(new CharacterFilter[]{
									includes == null? new UnionFilter(new CharacterFilter[] {
											new FullWidthFilter(),
											new HalfWidthFilter()}) : 
												new UnionFilter(includes) });
		}

		// When a part collected nothing, Finish returned null, and the union of FullWidthFilter
		// and HalfWidthFilter takes its place.
		CharacterFilter include = includes == null ?
			new UnionFilter(new CharacterFilter[] {
				new FullWidthFilter(),
				new HalfWidthFilter()}) :
			new UnionFilter(includes);

		CharacterFilter exlude = excludes == null ?
			new UnionFilter(new CharacterFilter[] {
				new FullWidthFilter(),
				new HalfWidthFilter()}) :
			new UnionFilter(excludes);

		// The exclude union is inverted, so the intersection keeps characters that are in the
		// include part and outside the exclude part.
		exlude.Include = false;

		return new IntersectFilter(new CharacterFilter[] { include, exlude });
	}

	/// <summary>
	/// Maps a symbol character to a predefined character-class filter, and returns null for any
	/// other character.
	/// </summary>
	private static CharacterFilter GetSpecialCharFilter(char type)
	{
		if (type == PatternRuleSets.PatternSymbols.UpperK)
		{
			return new HalfWidthKatakanaFilter();
		}

		if (type == PatternRuleSets.PatternSymbols.UpperH)
		{
			return new HalfWidthFilter();
		}

		if (type == PatternRuleSets.PatternSymbols.MappedUpperK)
		{
			return new FullWidthKatakanaFilter();
		}

		if (type == PatternRuleSets.PatternSymbols.MappedUpperJ)
		{
			return new HiraganaFilter();
		}

		if (type == PatternRuleSets.PatternSymbols.MappedUpperT)
		{
			return new SurrogateFilter();
		}

		if (type == PatternRuleSets.PatternSymbols.MappedUpperZ)
		{
			return new FullWidthFilter();
		}

		// Upper case, karakata.
		if (type == PatternRuleSets.PatternSymbols.UpperN)
		{
			return new IntersectFilter(new CharacterFilter[]{
								new HalfWidthKatakanaFilter(),
								new UpperKanaFilter()});
		}

		// Upper case, katagana.
		if (type == PatternRuleSets.PatternSymbols.MappedUpperN)
		{
			return new IntersectFilter(new CharacterFilter[]{
								new FullWidthKatakanaFilter(),
								new UpperKanaFilter()});
		}

		// Upper case, hiragana.
		if (type == PatternRuleSets.PatternSymbols.MappedUpperG)
		{
			return new IntersectFilter(new CharacterFilter[]{
								new HiraganaFilter(),
								new UpperKanaFilter()});
		}

		return null;
	}

	/// <summary>
	/// Collects single characters, ranges and nested filters for one part of a subset pattern. Feed
	/// and AddFilter calls made while not working are ignored, and Finish then returns null.
	/// </summary>
	private class CharSubsetAccumulator
	{
		private ArrayList includes;
		private System.Text.StringBuilder characters;
		private bool working;

		/// <summary>
		/// beginChar is the pending character that may still open a range; validBeginChar says it
		/// is set, and valiedHyphen says a dash followed it.
		/// </summary>
		private char beginChar;
		private bool validBeginChar;
		private bool valiedHyphen;

		public void Begin()
		{
			if (!working)
			{
				includes = new ArrayList();
				characters = new StringBuilder();
				validBeginChar = false;
				valiedHyphen = false;
				working = true;
			}
		}

		public void FeedHyphen()
		{
			if (!working)
			{
				return;
			}

			if (!validBeginChar)
			{
				throw new FormatException(
					SR.GetString("CharSubsetParsingHelper.FeedHyphen"));
			}

			if (valiedHyphen)
			{
				throw new FormatException(
					SR.GetString("CharSubsetParsingHelper.FeedHyphen"));
			}

			valiedHyphen = true;
		}

		public void FeedChar(char ch)
		{
			if (!working)
			{
				return;
			}

			// The first character is only held, because a following dash could make it a range
			// start.
			if (!validBeginChar)
			{
				beginChar = ch;
				validBeginChar = true;
				return;
			}

			// With no dash pending, the held character is committed as a single character and the
			// new one becomes pending.
			if (!valiedHyphen)
			{
				ProcessCharacterCache();
				beginChar = ch;
				validBeginChar = true;
				return;
			}

			// After a dash, the two characters form a range with the smaller bound first, so c,
			// dash, a also yields RangeFilter('a', 'c').
			includes.Add(beginChar < ch ? new RangeFilter(beginChar, ch) : new RangeFilter(ch, beginChar));
			valiedHyphen = false;
			validBeginChar = false;
		}

		/// <summary>
		/// Commits the pending character. A dash still pending at this point has no end character,
		/// so the method throws after committing.
		/// </summary>
		private void ProcessCharacterCache()
		{
			if (!validBeginChar)
			{
				return;
			}

			AppendCharacterCache(beginChar);
			validBeginChar = false;

			if (valiedHyphen)
			{
				throw new FormatException(
					SR.GetString("CharSubsetParsingHelper.ProcessCharacterCache"));
			}
		}

		private void AppendCharacterCache(char ch)
		{
			// Duplicates are skipped, so feeding a, b, a leaves ab in the buffer.
			for (int i = 0; i < characters.Length; i++)
			{
				if (characters[i] == ch)
				{
					return;
				}
			}

			characters.Append(ch);
		}

		public void AddFilter(CharacterFilter filter)
		{
			if (!working)
			{
				return;
			}

			// Committing first makes a dash left open before a nested filter throw.
			ProcessCharacterCache();
			includes.Add(filter);
		}

		public CharacterFilter[] Finish()
		{
			if (!working)
			{
				return null;
			}

			working = false;

			// Append first
			ProcessCharacterCache();

			// All single characters become one LimitedFilter, added after the ranges and nested
			// filters.
			if (characters.Length != 0)
			{
				includes.Add(new LimitedFilter(characters.ToString(), string.Empty));
			}

			CharacterFilter[] array = (CharacterFilter[])includes.ToArray(typeof(CharacterFilter));

			includes = null;
			characters = null;
			working = false;
			beginChar = '\0';
			validBeginChar = false;
			valiedHyphen = false;

			// An empty part returns null rather than an empty array, and the caller replaces null
			// with its fallback union.
			if (array.Length != 0)
			{
				return array;
			}

			return null;
		}
	}
}
