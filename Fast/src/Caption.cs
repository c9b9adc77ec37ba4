using System.Text;

namespace Fast;

/// <summary>
/// A short UI caption (column header, route label, form title) carrying up to three
/// representations, from shortest:
/// <para>
/// <b>ShortTitle</b> (&lt;= 10 chars) for the cramped spot — a column header, a window tab.
/// <see cref="Complete"/> derives it via <see cref="Abbreviate"/>. This is the <see cref="Header"/>.
/// </para>
/// <para>
/// <b>Title</b> — the full, authoritative name: window top-bar, detail label. Never null.
/// </para>
/// <para>
/// <b>Tooltip</b> — even wider detail shown on hover: a column header's tooltip, a route tab's
/// tooltip. Optional; <see cref="Tip"/> falls back to <see cref="Title"/> when unset.
/// </para>
/// </summary>
public readonly record struct Caption
{
    public string Title { get; init; }

    /// <summary>
    /// Init setters bypass the constructor, so a blank value set here stays blank. Header and Tip
    /// apply NonBlank again for that reason.
    /// </summary>
    public string? ShortTitle { get; init; }

    public string? Tooltip { get; init; }

    /// <summary>Null title becomes empty; blank short title / tooltip become null.</summary>
    public Caption(string title, string? shortTitle = null, string? tooltip = null)
    {
        Title = title ?? "";
        ShortTitle = NonBlank(shortTitle);
        Tooltip = NonBlank(tooltip);
    }

    /// <summary>The header text — <see cref="ShortTitle"/> when set, else <see cref="Title"/>.</summary>
    public string Header => NonBlank(ShortTitle) ?? Title;

    /// <summary>The tooltip text — <see cref="Tooltip"/> when set, else <see cref="Title"/>.</summary>
    public string Tip => NonBlank(Tooltip) ?? Title;

    /// <summary>Single strings convert to a caption with no explicit tooltip/short title.</summary>
    public static implicit operator Caption(string title) => new(title);

    /// <summary>Builds a caption from authored <see cref="LocalizedText"/> (UI label),
    /// copying its title, short title and tooltip.</summary>
    public static Caption FromLocalized(LocalizedText text) => new(text.Title, text.ShortTitle, text.Tooltip);

    /// <summary>
    /// A caption from full title (and optional tooltip), deriving the short form
    /// via <see cref="Abbreviate(string, int)"/> (max 10).
    /// </summary>
    public static Caption Complete(string title, string? tooltip = null)
    {
        // Guards Abbreviate, which calls Trim on the title.
        title ??= "";
        var sh = Abbreviate(title);
        // ShortTitle stays null when abbreviating changes nothing, so Header falls back to Title.
        // "Weight" keeps no short form, while "Confidence Level" gets "Confidence".
        return new Caption(
            title: title,
            shortTitle: string.Equals(sh, title, StringComparison.Ordinal) ? null : sh,
            tooltip: tooltip ?? title);
    }

    /// <summary>Null for null / empty / whitespace.</summary>
    public static string? NonBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;

    /// <summary>
    /// Semantic grid sort key from a logical header (not the raw model property name).
    /// Example: <c>Confidence</c> → <c>Grid.Confidence</c>; <c>|Weight|</c> → <c>Grid.AbsWeight</c>;
    /// <c>55.ALL.Key</c> → <c>Grid.55ALLKey</c>.
    /// </summary>
    /// <remarks>
    /// Each logical word gets its own capital letter; punctuation and spaces are not part of the
    /// primary sort key path. Symbol words expand only for keys, including <c>%</c> → <c>Pct</c>,
    /// <c>²</c> → <c>2</c>, and <c>+</c> → <c>Plus</c>.
    /// </remarks>
    public static string GridKey(string header)
    {
        if (string.IsNullOrWhiteSpace(header)) return "";

        header = header.Trim();
        // The header needs at least two characters so that a lone "|" is not read as both bars.
        // "|Weight|" becomes "Grid.AbsWeight", and "| |" gives an empty key.
        bool abs = header.Length >= 2 && header[0] == '|' && header[^1] == '|';
        var inner = abs ? header[1..^1].Trim() : header;
        if (inner.Length == 0) return "";

        var slug = new StringBuilder(inner.Length + 8);
        if (abs) slug.Append("Abs");
        // Symbols are expanded before splitting so that "Pct" and "Plus" land as separate words.
        // "Win %" becomes "Grid.WinPct", and "R²" stays one word, "Grid.R2".
        foreach (var rawWord in SplitWords(ExpandGridSymbols(inner)))
        {
            if (rawWord.Length == 0) continue;
            AppendGridWord(slug, rawWord);
        }

        // A header of only punctuation, such as "---", gives an empty key. With the bars, "|-|"
        // still gives "Grid.Abs".
        return slug.Length == 0 ? "" : "Grid." + slug;
    }

    private static string ExpandGridSymbols(string header)
    {
        var expanded = new StringBuilder(header.Length + 8);
        foreach (var c in header)
        {
            switch (c)
            {
                case '%':
                    expanded.Append(" Pct ");
                    break;
                case '²':
                    expanded.Append('2');
                    break;
                case '+':
                    expanded.Append(" Plus ");
                    break;
                default:
                    expanded.Append(c);
                    break;
            }
        }

        return expanded.ToString();
    }

    private static void AppendGridWord(StringBuilder slug, string word)
    {
        // Only leading and trailing non-alphanumerics are dropped and inner ones stay, so
        // "(O'Neil)" appends "O'Neil".
        var start = 0;
        while (start < word.Length && !char.IsLetterOrDigit(word[start])) start++;
        var end = word.Length;
        while (end > start && !char.IsLetterOrDigit(word[end - 1])) end--;
        if (end <= start) return;

        var token = word[start..end];
        // Only the first character is upper-cased and the rest keep their case, so "ALL" stays
        // "ALL".
        slug.Append(char.ToUpperInvariant(token[0]));
        if (token.Length > 1) slug.Append(token.AsSpan(1));
    }

    /// <summary>
    /// Short form of a title, capped at <paramref name="maxLength"/> (default 10). Titles that fit
    /// are returned as is; single-word titles are truncated; otherwise the first word is used when it
    /// fits, else an acronym of the words' first letters (on <c>_ - / space .</c>), uppercased.
    /// Falls back to truncating the first word when the acronym would be shorter than two letters.
    /// </summary>
    public static string Abbreviate(string title, int maxLength = 10)
    {
        // A value below 2 throws ArgumentOutOfRangeException, because the acronym rule needs room
        // for two letters.
        ArgumentOutOfRangeException.ThrowIfLessThan(maxLength, 2);

        title = title.Trim();
        if (title.Length <= maxLength) return title;

        var words = SplitWords(title);
        // No words means the title is all separators, for example twelve dashes. The title is then
        // cut to maxLength.
        if (words.Count == 0) return title[..maxLength];
        if (words.Count == 1) return TruncateWord(words[0], maxLength);
        // A multi-word title whose first word fits uses that word: "Confidence Level" becomes
        // "Confidence".
        if (words[0].Length <= maxLength) return words[0];

        var acronym = new StringBuilder(words.Count);
        foreach (var w in words)
        {
            if (w.Length == 0) continue;
            acronym.Append(char.ToUpperInvariant(w[0]));
            // The acronym stops at maxLength letters. "International Trade Volume" has a first
            // word of 13 characters, so it becomes "ITV".
            if (acronym.Length >= maxLength) break;
        }
        return acronym.Length < 2 ? TruncateWord(words[0], maxLength) : acronym.ToString();
    }

    /// <summary>
    /// UI label fallback for an identifier: underscores to spaces, camelCase / PascalCase split
    /// into words, each word's first letter kept and the rest lower-cased (<c>ConfidenceLevel</c> →
    /// <c>Confidence Level</c>, consecutive capitals kept together: <c>PDFReader</c> → <c>Pdf Reader</c>).
    /// Deterministic, so view and data stay in sync.
    /// </summary>
    public static string Humanize(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;

        var sb = new StringBuilder(name.Length + 8);
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            var ch = c == '_' ? ' ' : c;
            if (ch == ' ')
            {
                // Underscores and spaces collapse to one space, and leading ones are dropped.
                if (sb.Length > 0 && sb[^1] != ' ') sb.Append(' ');
                continue;
            }

            if (sb.Length > 0 && sb[^1] != ' ' && char.IsUpper(c))
            {
                // sb is non-empty here, so i is at least 1 and name[i - 1] is in range.
                var prevLower = char.IsLower(name[i - 1]);
                var nextLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                // A space is added at a lower-to-upper boundary, or before the last capital of a
                // run that is followed by lower case. At "R" in "PDFReader", "F" is upper but "e"
                // is lower.
                if (prevLower || nextLower) sb.Append(' ');
            }

            // The first letter of each word keeps its case, so "userId" becomes "user Id".
            sb.Append(sb.Length == 0 || sb[^1] == ' ' ? ch : char.ToLowerInvariant(ch));
        }

        // A trailing underscore or space leaves one space behind, which is removed here.
        if (sb.Length > 0 && sb[^1] == ' ') sb.Length--;
        return sb.ToString();
    }

    static readonly System.Buffers.SearchValues<char> WordSeparators =
        System.Buffers.SearchValues.Create(" -_/.");

    static List<string> SplitWords(string title)
    {
        var words = new List<string>();
        ReadOnlySpan<char> span = title;
        while (!span.IsEmpty)
        {
            var sep = span.IndexOfAny(WordSeparators);
            if (sep < 0)
            {
                words.Add(span.Trim().ToString());
                break;
            }
            // Consecutive separators give sep == 0 and add nothing, so "a--b" yields two words.
            if (sep > 0)
            {
                var w = span[..sep].Trim();
                if (!w.IsEmpty) words.Add(w.ToString());
            }
            span = span[(sep + 1)..];
        }
        return words;
    }

    /// <summary>
    /// TrimEnd drops any whitespace that the cut leaves at the end.
    /// </summary>
    static string TruncateWord(string word, int maxLength)
        => word.Length <= maxLength ? word : word[..maxLength].TrimEnd();
}
