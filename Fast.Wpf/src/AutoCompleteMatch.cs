namespace Fast.Wpf;

/// <summary>
/// Filter-aware matching for combobox autocomplete: every search character must appear in
/// order (not necessarily contiguous). Case-insensitive.
/// </summary>
public static class AutoCompleteMatch
{
	/// <summary>
	/// Example: "cmb" matches "ComboBox" (c, m, b in order), but "bmc" does not.
	/// </summary>
	public static bool IsMatch(string text, string query)
	{
		if (string.IsNullOrEmpty(query))
			return true;
		text ??= "";
		return FindMatchIndices(text, query) != null;
	}

	/// <param name="text">The candidate's display text.</param>
	/// <param name="query">The current search text; can be null.</param>
	/// <returns>
	/// The indices in <paramref name="text"/> of the earliest subsequence match for <paramref name="query"/>,
	/// or null when there is none. Returns an empty array when <paramref name="query"/> is empty.
	/// </returns>
	public static int[] FindMatchIndices(string text, string query)
	{
		if (string.IsNullOrEmpty(query))
			return [];

		// Greedy left-to-right scan. Each query letter takes the first unused match after the
		// previous one, and the scan never backtracks. Example: "ab" in "xaab" gives [1, 3].
		var indices = new int[query.Length];
		var position = 0;
		for (var i = 0; i < query.Length; i++)
		{
			var target = char.ToLowerInvariant(query[i]);
			var found = false;
			while (position < text.Length)
			{
				if (char.ToLowerInvariant(text[position]) == target)
				{
					indices[i] = position;
					position++;
					found = true;
					break;
				}
				position++;
			}
			if (!found)
				return null;
		}
		return indices;
	}

	/// <summary>
	/// The maximal runs in <paramref name="text"/> covered by the query's subsequence match,
	/// as (start, length) pairs in ascending order. Empty when there is no match.
	/// </summary>
	public static List<(int Start, int Length)> GetHighlightSpans(string text, string query)
	{
		var spans = new List<(int Start, int Length)>();
		if (string.IsNullOrEmpty(query) || string.IsNullOrEmpty(text))
			return spans;

		var indices = FindMatchIndices(text, query);
		if (indices is not { Length: > 0 })
			return spans;

		// Joins consecutive indices into runs. Example: indices [0, 1, 2, 5] give spans (0, 3) and
		// (5, 1).
		var runStart = indices[0];
		var previous = runStart;
		for (var i = 1; i < indices.Length; i++)
		{
			if (indices[i] == previous + 1)
			{
				previous = indices[i];
				continue;
			}
			spans.Add((runStart, previous - runStart + 1));
			runStart = previous = indices[i];
		}
		spans.Add((runStart, previous - runStart + 1));
		return spans;
	}
}
