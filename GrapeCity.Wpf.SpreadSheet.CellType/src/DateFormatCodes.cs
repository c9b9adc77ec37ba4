/// <summary>
/// Format members
/// </summary>
internal abstract class DateFormatCodes
{
    /// <summary>
    /// DateDisplayFieldsBuilder checks a format of exactly one character against this string and,
    /// on a hit, emits a single system-format field instead of tokenizing. The characters are the
    /// single-letter .NET standard date and time format specifiers.
    /// </summary>
    public static readonly string SystemFormatChars = "dDtTfFgGmMoOrRsuUyY";
    /// <summary>
    /// Format Pattern
    /// </summary>
    public static PatternMatcher TokenList
    {
        // Returns the one matcher built by the static constructor; every caller shares the same
        // instance.
        get
        {
            return _tokenList;
        }
    }
    /// <summary>
    /// Filled once by InitializeTokenList and read only through TokenList.
    /// </summary>
    private static PatternMatcher _tokenList;

    /// <summary>
    /// A static constructor runs before any static member is first used, so TokenList can never
    /// hand out the field before the rules are registered.
    /// </summary>
    static DateFormatCodes()
    {
        InitializeTokenList();
    }

    /// <summary>
    /// Registers one rule per token, pairing a tag from DateTokenNames with the pattern that
    /// recognizes it. DateDisplayFieldsBuilder compares each match's tag with the DateTokenNames
    /// fields using == on object, which is a reference comparison, so the tags passed here are the
    /// exact instances it tests for.
    /// </summary>
    private static void InitializeTokenList()
    {
        _tokenList = new PatternMatcher();

        // Quoted or escaped text, described by a backslash and two single-quote characters, is
        // tagged DefaultMatchValue; the builder appends the text of such matches to a literal
        // field instead of mapping them to a date part.
        _tokenList.Add(new PatternRule(PatternMatcher.DefaultMatchValue,
            new QuotedPattern('\\', '\'', '\'', false)));

        // Within each letter the rules run from the repeat rule down to a single letter: the
        // RepeatPattern with 4 and int.MaxValue first, then the literals "yyy", "yy" and "y". In
        // the builder the Fixed tags get a leading zero and the Unfixed ones none; y and yy are
        // two-digit years, while yyy and the repeat rule are four-digit years.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedFourDigitYear,
            new RepeatPattern("y", 4, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedFourDigitYear,
            new LiteralPattern("yyy")));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedTwoDigitYear,
            new LiteralPattern("yy")));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedTwoDigitYear,
            new LiteralPattern("y")));

        // Months use upper-case M: the repeat rule gives the full month name, "MMM" the
        // abbreviated name, and "MM" and "M" the number with and without a leading zero. Minutes
        // are registered separately below under lower-case m.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.LiteralMonth,
            new RepeatPattern("M", 4, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.AbbreviativeLiteralMonth,
            new LiteralPattern("MMM")));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedDigitMonth,
            new LiteralPattern("MM")));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedDigitMonth,
            new LiteralPattern("M")));

        // Lower-case d serves both weekday and day of month: the repeat rule gives the full
        // weekday name, "ddd" the abbreviated one, and "dd" and "d" the day with and without a
        // leading zero. A format consisting of "d" alone never reaches these rules, because the
        // builder treats it as a system format character first.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.WeekDay,
            new RepeatPattern("d", 4, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.AbbreviativeWeekDay,
            new LiteralPattern("ddd")));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedDay,
            new LiteralPattern("dd")));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedDay,
            new LiteralPattern("d")));

        // H is the 24-hour hour; the repeat rule means a leading zero and a single H none, and the
        // builder sets MidnightAs24 to false for both.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedHour,
            new RepeatPattern("H", 2, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedHour,
            new LiteralPattern("H")));

        // h is the 12-hour hour with the same split as H; the builder uses Hour0As12 for both
        // forms.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedShortHour,
            new RepeatPattern("h", 2, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedShortHour,
            new LiteralPattern("h")));

        // m is minutes, kept apart from the month's M; the repeat rule means a leading zero.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedMinute,
            new RepeatPattern("m", 2, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedMinute,
            new LiteralPattern("m")));

        // s is seconds; the repeat rule means a leading zero.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedSecond,
            new RepeatPattern("s", 2, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedSecond,
            new LiteralPattern("s")));

        // Here the repeat rule gives the full AM/PM designator and a single t the abbreviated one.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.AmPm,
            new RepeatPattern("t", 2, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.AbbreviativeAmPm,
            new LiteralPattern("t")));

        // Era: the repeat rule gives the full era name, "gg" the abbreviated name and "g" the era
        // symbol.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.LiteralEra,
            new RepeatPattern("g", 3, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.AbbreviativeLiteralEra,
            new LiteralPattern("gg")));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.SymbolEra,
            new LiteralPattern("g")));

        // e is the year within the era; the repeat rule means a leading zero.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedEraYear,
            new RepeatPattern("e", 2, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnfixedEraYear,
            new LiteralPattern("e")));

        // E is also the era year; the builder differs from e only by setting
        // ShowTraditionalFirstYear to true.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.FixedEraYearFirstAsStart,
            new RepeatPattern("E", 2, int.MaxValue)));
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.UnFixedEraYearFirstAsStart,
            new LiteralPattern("E")));

        // The only letter registered with a single RepeatPattern (lower count 1) and no literal
        // rule; its BCAD tag becomes a DateADDisplayField with no properties set.
        _tokenList.Add(new PatternRule(DateFormatCodes.DateTokenNames.BCAD,
            new RepeatPattern("A", 1, int.MaxValue)));
    }
    /// <summary>
    /// ctor
    /// </summary>
    protected DateFormatCodes()
    {
    }
    /// <summary>
    /// identity
    /// </summary>
    public sealed class DateTokenNames
    {
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedTwoDigitYear = "UnfixedTwoDigitYear";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedTwoDigitYear = "FixedTwoDigitYear";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedFourDigitYear = "UnfixedFourDigitYear";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedFourDigitYear = "FixedFourDigitYear";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedDigitMonth = "UnfixedDigitMonth";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedDigitMonth = "FixedDigitMonth";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object AbbreviativeLiteralMonth = "AbbreviativeLiteralMonth";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object LiteralMonth = "LiteralMonth";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedDay = "UnfixedDay";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedDay = "FixedDay";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object AbbreviativeWeekDay = "AbbreviativeWeekDay";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object WeekDay = "WeekDay";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedShortHour = "UnfixedShortHour";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedShortHour = "FixedShortHour";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedHour = "UnfixedHour";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedHour = "FixedHour";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedMinute = "UnfixedMinute";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedMinute = "FixedMinute";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedSecond = "UnfixedSecond";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedSecond = "FixedSecond";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object AbbreviativeAmPm = "AbbreviativeAmPm";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object AmPm = "AmPm";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object SymbolEra = "SymbolEra";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object AbbreviativeLiteralEra = "AbbreviativeLiteralEra";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object LiteralEra = "LiteralEra";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnfixedEraYear = "UnfixedEraYear";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedEraYear = "FixedEraYear";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object UnFixedEraYearFirstAsStart = "UnFixedEraYearFirstAsStart";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object FixedEraYearFirstAsStart = "FixedEraYearFirstAsStart";
        /// <summary>
        /// define pattern
        /// </summary>
        public static readonly object BCAD = "BCAD";
    }
}
