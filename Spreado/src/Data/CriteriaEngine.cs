/*
 * Sorts and filters a caller-owned list of rows in place, driven by formula arguments. Rows are
 * opaque: a resolver maps a row and a field name to a value, so any row type works. SortBy parses
 * one "field [direction], ..." argument into columns and sorts with a comparer that walks them in
 * order. FilterBy reads argument triples of field, comparator and reference values, applying each
 * triple in turn so they combine as AND. A row value passes a triple if any reference cell
 * satisfies the comparator. Both methods return without changes on malformed input.
 */
using GrapeCity.CalcEngine;
using System.Text.RegularExpressions;

namespace Spreado.Data;

internal static class CriteriaEngine
{
    /// <summary>
    /// Nothing happens with fewer than two rows, no sort argument, a blank spec, a parse exception,
    /// or no parsed columns. List.Sort is not stable, so rows that tie on every column may change
    /// relative order.
    /// </summary>
    public static void SortBy<T>(List<T> rows, IArguments arguments, int startIdx, Func<T, string, object?> resolver)
    {
        if (rows.Count <= 1 || startIdx >= arguments.Count)
        {
            return;
        }

        IEvaluationContext ctx = arguments.EvaluationContext;
        string sortParam = arguments[startIdx].GetScalarString(ctx);

        if (string.IsNullOrWhiteSpace(sortParam))
        {
            return;
        }

        SortColumn[] columns;
        try
        {
            columns = ParseSortColumns(sortParam);
        }
        catch
        {
            return;
        }

        if (columns.Length == 0)
        {
            return;
        }

        rows.Sort(new SortColumnComparer<T>(columns, resolver));
    }

    /// <summary>
    /// The arguments after startIdx must form whole triples. With startIdx 1 and 7 arguments, 6
    /// remain and two triples are applied; with 8 arguments, 7 remain and no filtering happens at
    /// all.
    /// </summary>
    public static void FilterBy<T>(List<T> rows, IArguments arguments, int startIdx, Func<T, string, object?> resolver)
    {
        IEvaluationContext ctx = arguments.EvaluationContext;
        int remaining = arguments.Count - startIdx;
        if (remaining % 3 > 0)
        {
            return;
        }

        for (int index = startIdx; index < arguments.Count; index += 3)
        {
            FilterByArgument(rows, arguments, index, resolver, ctx);
        }
    }

    /// <summary>
    /// A blank field name or comparator skips the whole triple. The reference argument is read with
    /// ToObjectTable, so its error cells arrive as empty strings.
    /// </summary>
    private static void FilterByArgument<T>(List<T> rows, IArguments arguments, int index, Func<T, string, object?> valueSelector, IEvaluationContext ctx)
    {
        if (rows.Count == 0)
        {
            return;
        }

        string fieldName = arguments[index].GetText(ctx, true);

        if (string.IsNullOrWhiteSpace(fieldName))
        {
            return;
        }

        string comparatorText = arguments[index + 1].GetText(ctx, true);

        if (string.IsNullOrWhiteSpace(comparatorText))
        {
            return;
        }

        ParsedComparator comparator = ParseComparator(comparatorText);
        ObjectTable referenceTable = arguments[index + 2].ToObjectTable(ctx);

        // Each row's value is looked up once per triple, and rows that fail are removed.
        rows.RemoveAll(row => !Matches(valueSelector(row, fieldName), comparator, referenceTable));
    }

    /// <summary>
    /// The comparison kind is chosen from the row value's runtime type, not the reference cells'. A
    /// bool goes down the numeric path as 1 or 0. Other numeric types such as byte or uint fall to
    /// the string path. Negation is applied last, so with "!" a null value or an unknown operator
    /// makes the row pass.
    /// </summary>
    private static bool Matches(object? value, ParsedComparator comparator, ObjectTable table)
    {
        bool result = value switch
        {
            DateTime => MatchDateTime(value, table, comparator.Operator),
            bool or int or short or long or float or double or decimal => MatchDouble(value, table, comparator.Operator),
            _ => MatchString(value, table, comparator.Operator, comparator.IgnoreCase),
        };

        return comparator.Negate ? !result : result;
    }

    private static bool MatchDateTime(object? value, ObjectTable table, string comparator)
    {
        if (value is null)
        {
            return false;
        }

        DateTime left = Convert.ToDateTime(value);

        for (int row = 0; row < table.RowCount; row++)
        {
            for (int col = 0; col < table.ColCount; col++)
            {
                object? cell = table.GetObject(row, col);
                if (cell is null)
                {
                    continue;
                }

                // Reference cells that are not dates, for example the empty string from a blank
                // cell, are skipped.
                DateTime right;
                try
                {
                    // Convert.ToDateTime throws InvalidCastException for numeric cells, so numbers
                    // in the reference are skipped as well. Strings are parsed with the current
                    // culture.
                    right = Convert.ToDateTime(cell);
                }
                catch (Exception e) when (e is FormatException or InvalidCastException)
                {
                    continue;
                }
                // Text operators such as "contains", "in" or "regex" never match a date.
                bool matched = comparator switch
                {
                    "=" => left == right,
                    ">" => left > right,
                    ">=" => left >= right,
                    "<" => left < right,
                    "<=" => left <= right,
                    _ => false,
                };

                if (matched)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool MatchDouble(object? value, ObjectTable table, string comparator)
    {
        if (value is null)
        {
            return false;
        }

        double left = Convert.ToDouble(value);

        for (int row = 0; row < table.RowCount; row++)
        {
            for (int col = 0; col < table.ColCount; col++)
            {
                object? cell = table.GetObject(row, col);
                if (cell is null)
                {
                    continue;
                }

                double right;
                try
                {
                    // A non-numeric string, including the empty string from a blank cell, throws
                    // FormatException and the cell is skipped.
                    right = Convert.ToDouble(cell);
                }
                catch (Exception e) when (e is FormatException or InvalidCastException)
                {
                    continue;
                }
                // "=" uses an absolute tolerance of 1e-9, so 0.1 + 0.2 equals 0.3 here.
                bool matched = comparator switch
                {
                    "=" => Math.Abs(left - right) < 0.000000001d,
                    ">" => left > right,
                    ">=" => left >= right,
                    "<" => left < right,
                    "<=" => left <= right,
                    _ => false,
                };

                if (matched)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool MatchString(object? value, ObjectTable table, string comparator, bool ignoreCase)
    {
        if (value is null)
        {
            return false;
        }

        string left = Convert.ToString(value) ?? string.Empty;

        // Unknown operators return false, which only lets rows through when the comparator is
        // negated.
        return comparator switch
        {
            "regex" => MatchRegex(left, table, ignoreCase),
            "contains" => MatchContains(left, table, ignoreCase, needleInHaystack: true),
            "in" => MatchContains(left, table, ignoreCase, needleInHaystack: false),
            "=" or ">" or ">=" or "<" or "<=" => CompareStrings(left, table, comparator, ignoreCase),
            _ => false,
        };
    }

    /// <summary>
    /// Each reference cell is used as a pattern. A blank cell gives the empty pattern, which
    /// matches every string. A malformed pattern throws out of FilterBy.
    /// </summary>
    private static bool MatchRegex(string left, ObjectTable table, bool ignoreCase)
    {
        RegexOptions options = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;

        for (int row = 0; row < table.RowCount; row++)
        {
            for (int col = 0; col < table.ColCount; col++)
            {
                string pattern = Convert.ToString(table.GetObject(row, col)) ?? string.Empty;
                if (Regex.IsMatch(left, pattern, options))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// For "contains", the row value must contain some reference cell. For "in", the row value must
    /// appear inside some cell; a cell "apple,pear" lets "pear" and also "ear" match.
    /// </summary>
    private static bool MatchContains(string left, ObjectTable table, bool ignoreCase, bool needleInHaystack)
    {
        for (int row = 0; row < table.RowCount; row++)
        {
            for (int col = 0; col < table.ColCount; col++)
            {
                string? right = Convert.ToString(table.GetObject(row, col));
                bool matched = needleInHaystack
                    ? Contains(left, right, ignoreCase)
                    : Contains(right, left, ignoreCase);

                if (matched)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool CompareStrings(string left, ObjectTable table, string comparator, bool ignoreCase)
    {
        // Ordinal comparison orders by character code, so without ignore case "B" sorts before
        // "a".
        StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

        for (int row = 0; row < table.RowCount; row++)
        {
            for (int col = 0; col < table.ColCount; col++)
            {
                string right = Convert.ToString(table.GetObject(row, col)) ?? string.Empty;
                int comparison_result = string.Compare(left, right, comparison);

                bool matched = comparator switch
                {
                    "=" => comparison_result == 0,
                    ">" => comparison_result > 0,
                    ">=" => comparison_result >= 0,
                    "<" => comparison_result < 0,
                    "<=" => comparison_result <= 0,
                    _ => false,
                };

                if (matched)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool Contains(string? haystack, string? needle, bool ignoreCase)
    {
        // An empty or null string on either side never matches, so blank reference cells cannot
        // satisfy "contains" or "in".
        if (string.IsNullOrEmpty(haystack) || string.IsNullOrEmpty(needle))
        {
            return false;
        }

        return haystack.Contains(needle, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }

    /// <summary>
    /// "Name, Age desc" gives Name ascending and Age descending. Segments split on commas and then
    /// on spaces. A second word starting with D or d means descending, any other second word means
    /// ascending, and later words are ignored.
    /// </summary>
    private static SortColumn[] ParseSortColumns(string sortParameter)
    {
        string[] segments = sortParameter.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        if (segments.Length == 0)
        {
            return Array.Empty<SortColumn>();
        }

        SortColumn[] columns = new SortColumn[segments.Length];
        int count = 0;

        foreach (string segment in segments)
        {
            string[] pair = segment.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (pair.Length == 0)
            {
                continue;
            }

            bool descending = pair.Length > 1 && pair[1].StartsWith("D", StringComparison.OrdinalIgnoreCase);
            columns[count++] = new SortColumn(pair[0], descending);
        }

        // The array is trimmed when some segments produced no column.
        return count == columns.Length ? columns : columns[..count];
    }

    /// <summary>
    /// Matching is case-insensitive. A '!' anywhere negates the result and is removed, so "!="
    /// becomes a negated "=". A leading 'i' switches string comparisons to ignore case, except in
    /// "in" itself; "iin" therefore means case-insensitive "in", and "!IContains" means negated
    /// case-insensitive "contains".
    /// </summary>
    private static ParsedComparator ParseComparator(string comparator)
    {
        comparator = comparator.ToLowerInvariant();
        bool negate = comparator.Contains('!');
        comparator = comparator.Replace("!", string.Empty);

        bool ignoreCase = comparator.StartsWith('i') && !comparator.StartsWith("in");
        if (ignoreCase)
        {
            comparator = comparator[1..];
        }

        return new ParsedComparator(comparator, negate, ignoreCase);
    }

    /// <summary>
    /// In ascending order nulls sort last and NaN sorts after all other doubles; a descending
    /// column flips both. Values of the same IComparable type use their own ordering. Mixed types
    /// compare as case-insensitive text, so the int 10 sorts before the string "9", because "1" is
    /// less than "9".
    /// </summary>
    private static int CompareSortKeys(object? left, object? right)
    {
        if (ReferenceEquals(left, right))
        {
            return 0;
        }

        if (left is null)
        {
            return 1;
        }

        if (right is null)
        {
            return -1;
        }

        if (left is double leftDouble && right is double rightDouble)
        {
            if (double.IsNaN(leftDouble) && double.IsNaN(rightDouble))
            {
                return 0;
            }

            if (double.IsNaN(leftDouble))
            {
                return 1;
            }

            if (double.IsNaN(rightDouble))
            {
                return -1;
            }

            return leftDouble.CompareTo(rightDouble);
        }

        if (left is IComparable comparable && left.GetType() == right.GetType())
        {
            return comparable.CompareTo(right);
        }

        return string.Compare(Convert.ToString(left), Convert.ToString(right), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Field is passed to the resolver unchanged; Descending negates the comparison for this
    /// column.
    /// </summary>
    private readonly record struct SortColumn(string Field, bool Descending);

    /// <summary>
    /// Operator is the lowercased comparator with '!' and the ignore-case prefix removed.
    /// </summary>
    private readonly record struct ParsedComparator(string Operator, bool Negate, bool IgnoreCase);

    /// <summary>
    /// Columns are compared in the order given, and the first non-zero result decides; descending
    /// columns negate it.
    /// </summary>
    private sealed class SortColumnComparer<T>(SortColumn[] columns, Func<T, string, object?> valueSelector) : IComparer<T>
    {
        public int Compare(T? x, T? y)
        {
            foreach (SortColumn column in columns)
            {
                object? leftValue = valueSelector(x!, column.Field);
                object? rightValue = valueSelector(y!, column.Field);
                int compare = CriteriaEngine.CompareSortKeys(leftValue, rightValue);

                if (compare != 0)
                {
                    return column.Descending ? -compare : compare;
                }
            }

            return 0;
        }
    }
}
