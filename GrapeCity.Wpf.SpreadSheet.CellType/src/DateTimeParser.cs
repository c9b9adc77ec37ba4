/// <summary>
/// Converts parsed text and date, offset and time values to spreadsheet serial numbers and back,
/// and decides whether a number-format pattern is a date format. ParseDate and ToSerialDate both
/// move dates before March 1900 by one day, in opposite directions, so that converting one way and
/// then back returns the value you started with. IsDateFormat collects runs of Y, D, M, H and S
/// letters and checks each run against the per-letter caps in maxRepeatCounts. Uses1904DateSystem
/// is read only by ParseDate.
/// </summary>
internal class DateTimeParser
{
	private bool uses1904DateSystem;
	/// <summary>
	/// Upper limit on how often each letter may occur in one token; a letter with no entry makes
	/// the token invalid.
	/// </summary>
	private System.Collections.Generic.Dictionary<char, int> maxRepeatCounts = new System.Collections.Generic.Dictionary<char, int>();
	public DateTimeParser()
	{
		maxRepeatCounts.Add('Y', 4);
		maxRepeatCounts.Add('D', 4);
		maxRepeatCounts.Add('M', 5);
		maxRepeatCounts.Add('H', 2);
		maxRepeatCounts.Add('S', 2);
	}
	public bool Uses1904DateSystem
	{
		get
		{
			return uses1904DateSystem;
		}
		set
		{
			uses1904DateSystem = value;
		}
	}
	public object ParseDate(object value)
	{
		double serial = (double.NaN);
		// The value must not be null, because ToString is called on it. When the date parse
		// succeeds, the number parse is skipped and serial stays NaN.
		if (System.DateTime.TryParse(value.ToString(), out var result) || double.TryParse(value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out serial))
		{
			serial = (double.IsNaN(serial) ? result.ToOADate() : serial);
			if (Uses1904DateSystem)
			{
				// 1462 is added when the 1904 date system is on.
				serial += 1462.0;
			}
			// Both bounds are exclusive, and out-of-range input is returned unchanged. Text that
			// parses as neither a date nor a number gives null.
			if (serial > -657435.0 && serial < 2958466.0)
			{
				System.DateTime dateTime = System.DateTime.FromOADate(serial);
				// Example: serial 1 gives 1899-12-31 from FromOADate, and adding one day makes it
				// 1900-01-01.
				if (dateTime.Year == 1900 && dateTime.Month < 3)
				{
					dateTime = dateTime.AddDays(1.0);
				}
				return dateTime;
			}
			return value;
		}
		return null;
	}
	public bool IsDateFormat(string pattern)
	{
		if (string.IsNullOrWhiteSpace(pattern))
		{
			return false;
		}
		pattern = pattern.ToUpperInvariant().Trim();
		// A leading bracket section is removed; the pattern is rejected if that section is never
		// closed or nothing follows it.
		if (pattern[0] == '[')
		{
			int closeBracket = pattern.IndexOf(']');
			if (closeBracket == -1 || closeBracket == pattern.Length - 1)
			{
				return false;
			}
			pattern = pattern.Substring(closeBracket + 1);
		}
		int startIndex = -1;
		int tokenLength = 0;
		bool inToken = false;
		bool? allTokensValid = default(bool?);
		int i = 0;
		for (; i < pattern.Length; i++)
		{
			char c = pattern[i];
			switch (c)
			{
			// Jumps to the closing bracket, so the text inside brackets never forms a token.
			case '[':
				for (; i < pattern.Length && pattern[i] != ']'; i++)
				{
				}
				break;
			default:
				inToken = false;
				// A space returns true early once every token read so far is valid.
				if (c == ' ' && allTokensValid.HasValue && allTokensValid.Value)
				{
					return true;
				}
				if (tokenLength != 0)
				{
					string text = pattern.Substring(startIndex, tokenLength);
					startIndex = i;
					tokenLength = 0;
					if (!allTokensValid.HasValue)
					{
						allTokensValid = IsValidDateToken(text);
					}
					else
					{
						allTokensValid = allTokensValid.Value & IsValidDateToken(text);
					}
				}
				break;
			case 'Y':
			case 'D':
			case 'M':
			case 'H':
			case 'S':
				// Consecutive letters form one token, even when they differ: "YYMM" is one token,
				// checked as two Y's and two M's.
				if (!inToken)
				{
					inToken = true;
					startIndex = i;
					tokenLength = 1;
				}
				else
				{
					tokenLength++;
				}
				break;
			}
		}
		if (tokenLength != 0 && i == pattern.Length)
		{
			string format = pattern.Substring(startIndex, tokenLength);
			if (!allTokensValid.HasValue)
			{
				allTokensValid = IsValidDateToken(format);
			}
			else
			{
				allTokensValid = allTokensValid.Value & IsValidDateToken(format);
			}
		}
		// A pattern with no tokens, such as "0.00", leaves the flag null and returns false.
		if (allTokensValid.HasValue && allTokensValid.Value)
		{
			return true;
		}
		return false;
	}
	private bool IsValidDateToken(string token)
	{
		if (string.IsNullOrWhiteSpace(token))
		{
			return false;
		}
		System.Collections.Generic.IEnumerable<CharCount<char, int>> enumerable = System.Linq.Enumerable.Select(System.Linq.Enumerable.GroupBy(token, c => c), g => new CharCount<char, int>(g.Key, System.Linq.Enumerable.Count(g)));
		foreach (CharCount<char, int> item in enumerable)
		{
			int value = 0;
			if (!maxRepeatCounts.TryGetValue(item.Key, out value))
			{
				return false;
			}
			if (item.Count > value)
			{
				return false;
			}
		}
		return true;
	}
	public object ToSerialDate(System.DateTime date)
	{
		// Reverses the ParseDate shift: 1900-01-01 becomes 1899-12-31, which converts to 1.
		if (date.Year == 1900 && date.Month < 3)
		{
			date = date.AddDays(-1.0);
		}
		double result = 0.0;
		try
		{
			result = date.ToOADate();
			return result;
		}
		catch (System.OverflowException)
		{
			// A date that ToOADate can't convert gives 0.
			result = 0.0;
			return result;
		}
	}
	public object ToSerialDate(System.DateTimeOffset date)
	{
		// Uses the clock time and drops the offset.
		return this.ToSerialDate(date.DateTime);
	}
	public object ToSerialDate(System.TimeSpan time)
	{
		// This date is OLE Automation day zero, so the result is the time span as a fraction of a
		// day; six hours gives 0.25.
		System.DateTime dateTime = new System.DateTime(1899, 12, 30);
		if (time.Ticks >= 0)
		{
			dateTime = dateTime.Add(time);
			double result = 0.0;
			try
			{
				result = dateTime.ToOADate();
				return result;
			}
			catch (System.OverflowException)
			{
				result = 0.0;
				return result;
			}
		}
		// A negative time span gives 0.
		return 0.0;
	}
}
