/// <summary>
/// Holds one static PatternMatcher that tokenizes date-time format strings; the static constructor
/// builds it once through InitRules. Each PatternRule tags a run of format letters with a
/// DateTokenNames key, while the quoted-text rule tags its matches with
/// PatternMatcher.DefaultMatchValue, which DateFieldsBuilder turns into literal fields. After the
/// rules, InitRules fills the matcher's Forward collection with Relation entries between token
/// names. DateTokenNames supplies the shared key objects that this class and DateFieldsBuilder both
/// compare against.
/// </summary>
internal abstract class DateTokenRules
{
	#region static
	/// <summary>
	/// Assigned only in InitRules; every reader of DateTokenizer shares this one instance.
	/// </summary>
	private static PatternMatcher tokenRuleCollection;

	/// <summary>
	/// The static constructor runs before the first access to DateTokenizer, so the rules and
	/// relations are complete whenever it is read.
	/// </summary>
	static DateTokenRules()
	{
		InitRules();
	}

	/// <summary>
	/// Provides api to match tokens in a date time format.
	/// </summary>
	public static PatternMatcher DateTokenizer
	{
		get { return tokenRuleCollection; }
	}

	// Construct native-token (scanner's native nature) token and assign regex-expression(s) to it.
	private static void InitRules()
	{
		// For each letter, the length ranges of its rules do not overlap, so each run length
		// belongs to one rule: for M, four or more is LiteralMonth, exactly MMM is
		// AbbreviativeLiteralMonth, and one or two is DigitMonth.
		tokenRuleCollection = new PatternMatcher();
		// The quoted-section rule is built from backslash and single-quote characters and tagged
		// DefaultMatchValue, so its matches come out as literal text rather than as date tokens.
		tokenRuleCollection.Add(new PatternRule(PatternMatcher.DefaultMatchValue,
			new QuotedPattern('\\', '\'', '\'', false)));

		// Three or more y letters tag FourDigitYear, so yyy is treated the same as yyyy; one or
		// two y letters tag TwoDigitYear.
		tokenRuleCollection.Add(new PatternRule(DateTokenNames.FourDigitYear,
			new RepeatPattern("y", 3, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.TwoDigitYear,
			new RepeatPattern("y", 1, 2)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.LiteralMonth,
			new RepeatPattern("M", 4, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.AbbreviativeLiteralMonth,
			new LiteralPattern("MMM")));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.DigitMonth,
			new RepeatPattern("M", 1, 2)));

		// Day, Hour, ShortHour, Minute, Second and EraYear accept any run length from one up, so d
		// and ddd both tag Day.
		tokenRuleCollection.Add(new PatternRule(DateTokenNames.Day,
		   new RepeatPattern("d", 1, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.Hour,
			new RepeatPattern("H", 1, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.ShortHour,
			new RepeatPattern("h", 1, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.Minute,
			new RepeatPattern("m", 1, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.Second,
			new RepeatPattern("s", 1, int.MaxValue)));

		// Two or more t letters tag AmPm, and a single t tags AbbreviativeAmPm.
		tokenRuleCollection.Add(new PatternRule(DateTokenNames.AmPm,
			new RepeatPattern("t", 2, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.AbbreviativeAmPm,
			new LiteralPattern("t")));

		// Eras split the g run the same way: three or more is LiteralEra, gg is
		// AbbreviativeLiteralEra and g is SymbolEra.
		tokenRuleCollection.Add(new PatternRule(DateTokenNames.LiteralEra,
			new RepeatPattern("g", 3, int.MaxValue)));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.AbbreviativeLiteralEra,
			new LiteralPattern("gg")));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.SymbolEra,
			new LiteralPattern("g")));

		tokenRuleCollection.Add(new PatternRule(DateTokenNames.EraYear,
			new RepeatPattern("e", 1, int.MaxValue)));

		// Each relation between a name and itself is added without a mode, and every relation
		// between two different names passes AdjacencyMode._amv.
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.FourDigitYear, DateTokenNames.FourDigitYear));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.TwoDigitYear, DateTokenNames.TwoDigitYear));
		// Relations between different names link the two year forms, the month forms, the two
		// AM/PM forms, the era forms, each year form with every era form and EraYear, and Hour
		// with ShortHour and both AM/PM forms.
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.TwoDigitYear, DateTokenNames.FourDigitYear, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.LiteralMonth, DateTokenNames.LiteralMonth));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.AbbreviativeLiteralMonth, DateTokenNames.AbbreviativeLiteralMonth));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.DigitMonth, DateTokenNames.DigitMonth));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.LiteralMonth, DateTokenNames.AbbreviativeLiteralMonth, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.LiteralMonth, DateTokenNames.DigitMonth, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.DigitMonth, DateTokenNames.AbbreviativeLiteralMonth, AdjacencyMode._amv));
		// Day, Minute and Second have only self relations, so no relation here links them to
		// another name.
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.Day, DateTokenNames.Day));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.Hour, DateTokenNames.Hour));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.ShortHour, DateTokenNames.ShortHour));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.AmPm, DateTokenNames.AmPm));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.AmPm, DateTokenNames.AbbreviativeAmPm, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.AbbreviativeAmPm, DateTokenNames.AbbreviativeAmPm));
		// Hour is linked to ShortHour and to both AM/PM forms, while ShortHour has no relation of
		// its own to the AM/PM tokens.
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.Hour, DateTokenNames.ShortHour, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.Hour, DateTokenNames.AmPm, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.Hour, DateTokenNames.AbbreviativeAmPm, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.Minute, DateTokenNames.Minute));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.Second, DateTokenNames.Second));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.LiteralEra, DateTokenNames.AbbreviativeLiteralEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.LiteralEra, DateTokenNames.SymbolEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.AbbreviativeLiteralEra, DateTokenNames.SymbolEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.LiteralEra, DateTokenNames.LiteralEra));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.AbbreviativeLiteralEra, DateTokenNames.AbbreviativeLiteralEra));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.SymbolEra, DateTokenNames.SymbolEra));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.EraYear, DateTokenNames.EraYear));
		// Both year forms are linked to every era form and to EraYear.
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.FourDigitYear, DateTokenNames.LiteralEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.FourDigitYear, DateTokenNames.AbbreviativeLiteralEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.FourDigitYear, DateTokenNames.SymbolEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.FourDigitYear, DateTokenNames.EraYear, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.TwoDigitYear, DateTokenNames.LiteralEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.TwoDigitYear, DateTokenNames.AbbreviativeLiteralEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.TwoDigitYear, DateTokenNames.SymbolEra, AdjacencyMode._amv));
		tokenRuleCollection.Forward.Add(new Relation(DateTokenNames.TwoDigitYear, DateTokenNames.EraYear, AdjacencyMode._amv));
	}
	#endregion static

	/// <summary>
	/// Keys used as rule tags; the builder compares match tags with == against these same static
	/// readonly instances.
	/// </summary>
	public sealed class DateTokenNames
	{
		/// <summary>
		/// Each key is a string typed as object, so == between two object-typed references compares
		/// identity rather than text.
		/// </summary>
		public static readonly object TwoDigitYear = "TwoDigitYear";
		public static readonly object FourDigitYear = "FourDigitYear";
		public static readonly object Day = "Day";
		public static readonly object Hour = "Hour";
		public static readonly object Minute = "Minute";
		public static readonly object Second = "Second";
		public static readonly object AmPm = "AmPm";
		public static readonly object AbbreviativeAmPm = "AbbreviativeAmPm";
		public static readonly object LiteralMonth = "LiteralMonth";
		public static readonly object DigitMonth = "DigitMonth";
		public static readonly object LiteralEra = "LiteralEra";
		public static readonly object EraYear = "EraYear";
		public static readonly object AbbreviativeLiteralMonth = "AbbreviativeLiteralMonth";
		public static readonly object ShortHour = "ShortHour";
		public static readonly object AbbreviativeLiteralEra = "AbbreviativeLiteralEra";
		public static readonly object SymbolEra = "SymbolEra";
	}
}
